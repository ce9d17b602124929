using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Orcamentos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento do agregado <see cref="Orcamento"/>: a raiz, as rubricas (cascata), a unicidade
/// (condomínio, ano) e o acesso à nav <c>Rubricas</c> pelo campo.
/// </summary>
public sealed class OrcamentoConfiguration : IEntityTypeConfiguration<Orcamento>
{
    public void Configure(EntityTypeBuilder<Orcamento> builder)
    {
        builder.ToTable("orcamentos");
        builder.HasKey(o => o.Id);

        builder.Property(o => o.Ano).IsRequired();
        builder.Property(o => o.Estado).HasConversion<int>().IsRequired();
        builder.Property(o => o.DataDeAprovacao);

        // Computed values: the total is derived from the line items, so storing it could let it
        // drift from them.
        builder.Ignore(o => o.TotalAnual);
        builder.Ignore(o => o.Aprovado);

        // Set before HasMany; the navigation must already be known for FindNavigation to return
        // it, otherwise the null-forgiving access would throw.
        builder.Metadata.FindNavigation(nameof(Orcamento.Rubricas))!
            .SetPropertyAccessMode(PropertyAccessMode.Field);
        builder.HasMany(o => o.Rubricas)
            .WithOne().HasForeignKey(r => r.OrcamentoId).OnDelete(DeleteBehavior.Cascade);

        // At most one budget per condominium and year, whatever its state.
        builder.HasIndex(o => new { o.CondominioId, o.Ano }).IsUnique();
    }
}
