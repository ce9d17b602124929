using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.ContasCorrentes;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento do SEGURO ANUAL. Unicidade PARCIAL (condomínio, ano) só sobre NÃO anulados — a
/// anulação liberta o ano para um novo seguro.
/// </summary>
public sealed class SeguroAnualConfiguration : IEntityTypeConfiguration<SeguroAnual>
{
    public void Configure(EntityTypeBuilder<SeguroAnual> builder)
    {
        builder.ToTable("seguros_anuais");
        builder.HasKey(s => s.Id);

        builder.Property(s => s.Ano).IsRequired();
        builder.Property(s => s.ValorTotal).HasPrecision(12, 2).IsRequired();
        builder.Property(s => s.DataDeEmissao).IsRequired();
        builder.Property(s => s.DataDeVencimento).IsRequired();
        builder.Property(s => s.NumeroDeEncargos).IsRequired();
        builder.Property(s => s.Anulado).IsRequired();

        // The filter text is raw SQL, so it depends on the physical column name "anulado" and on
        // boolean syntax that both Npgsql and SQLite accept.
        builder.HasIndex(s => new { s.CondominioId, s.Ano })
            .IsUnique()
            .HasFilter("NOT anulado");
    }
}
