/*
 * Maps EmissaoDeQuotas to the emissoes_de_quotas table and stores its money columns with two
 * decimals. Periodo and TotalEmitido are not stored, and a unique index keeps one emission per
 * condominio and month.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.ContasCorrentes;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class EmissaoDeQuotasConfiguration : IEntityTypeConfiguration<EmissaoDeQuotas>
{
    public void Configure(EntityTypeBuilder<EmissaoDeQuotas> builder)
    {
        builder.ToTable("emissoes_de_quotas");
        builder.HasKey(e => e.Id);

        builder.Property(e => e.Ano).IsRequired();
        builder.Property(e => e.Mes).IsRequired();
        builder.Property(e => e.DataDeEmissao).IsRequired();
        builder.Property(e => e.DataDeVencimento).IsRequired();
        // Precision 12 with scale 2 allows values up to 9999999999.99.
        builder.Property(e => e.OrcamentoMensal).HasPrecision(12, 2).IsRequired();
        builder.Property(e => e.TotalFundoDeReserva).HasPrecision(12, 2).IsRequired();
        builder.Property(e => e.NumeroDeEncargos).IsRequired();

        // Not mapped, so these have no column and can't be used in queries translated to SQL.
        builder.Ignore(e => e.Periodo);
        builder.Ignore(e => e.TotalEmitido);
        // A second emission for the same condominio, Ano and Mes fails in the database at save
        // time.
        builder.HasIndex(e => new { e.CondominioId, e.Ano, e.Mes }).IsUnique();
    }
}
