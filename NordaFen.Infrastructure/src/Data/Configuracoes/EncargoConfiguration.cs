/*
 * Maps Encargo to the encargos table. It stores money columns with two decimals and Tipo as an
 * integer, and leaves the derived amounts unstored. Its foreign keys to Fracao, EmissaoDeQuotas,
 * SeguroAnual and Pagamento all use restricted deletion.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.ContasCorrentes;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class EncargoConfiguration : IEntityTypeConfiguration<Encargo>
{
    public void Configure(EntityTypeBuilder<Encargo> builder)
    {
        builder.ToTable("encargos");
        builder.HasKey(e => e.Id);

        builder.Property(e => e.Descricao).HasMaxLength(200).IsRequired();
        builder.Property(e => e.Tipo).HasConversion<int>().IsRequired();
        builder.Property(e => e.DataDeEmissao).IsRequired();
        builder.Property(e => e.DataDeVencimento).IsRequired();
        builder.Property(e => e.Valor).HasPrecision(12, 2).IsRequired();
        builder.Property(e => e.ValorLiquidado).HasPrecision(12, 2).IsRequired();
        builder.Property(e => e.Anulado).IsRequired();
        builder.Property(e => e.ValorPerdoado).HasPrecision(12, 2).IsRequired();
        builder.Property(e => e.PerdoadoEm);
        builder.Property(e => e.MotivoDoPerdao).HasMaxLength(500);
        // Ano and Mes have no IsRequired, so whether they accept null follows their CLR types.
        builder.Property(e => e.Ano);
        builder.Property(e => e.Mes);
        builder.Property(e => e.DeAbertura).IsRequired();

        // These five are not mapped, so they have no column and queries that filter on them can't
        // be translated to SQL.
        builder.Ignore(e => e.PorLiquidar);
        builder.Ignore(e => e.Liquidado);
        builder.Ignore(e => e.Perdoado);
        builder.Ignore(e => e.ValorDevido);
        builder.Ignore(e => e.Periodo);

        // Relação com a Fracção: a fracção é agregado próprio; o Encargo guarda o Id.
        builder.HasOne<NordaFen.Domain.Condominios.Fracao>().WithMany().HasForeignKey(e => e.FracaoId).OnDelete(DeleteBehavior.Restrict);
        // With Restrict, the database refuses to delete a Fracao, emission, seguro or pagamento
        // that an encargo still references.
        builder.HasOne<NordaFen.Domain.ContasCorrentes.EmissaoDeQuotas>().WithMany().HasForeignKey(e => e.EmissaoId).OnDelete(DeleteBehavior.Restrict);
        builder.HasOne<NordaFen.Domain.ContasCorrentes.SeguroAnual>().WithMany().HasForeignKey(e => e.SeguroId).OnDelete(DeleteBehavior.Restrict);
        builder.HasOne<NordaFen.Domain.ContasCorrentes.Pagamento>().WithMany().HasForeignKey(e => e.AntecipadoPorId).OnDelete(DeleteBehavior.Restrict);
        // Non-unique; it serves lookups by CondominioId, then FracaoId, ordered or ranged on
        // DataDeVencimento.
        builder.HasIndex(e => new { e.CondominioId, e.FracaoId, e.DataDeVencimento });
    }
}
