/*
 * Maps budget line items to the rubricas_do_orcamento table; the link to their budget, with
 * cascade delete, is declared on the budget's side, so this configuration adds only columns and
 * uniqueness.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Orcamentos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento da <see cref="RubricaDoOrcamento"/>: descrição e valor anual. UNIQUE
/// (OrcamentoId, Descricao).
/// </summary>
public sealed class RubricaDoOrcamentoConfiguration : IEntityTypeConfiguration<RubricaDoOrcamento>
{
    public void Configure(EntityTypeBuilder<RubricaDoOrcamento> builder)
    {
        builder.ToTable("rubricas_do_orcamento");
        builder.HasKey(r => r.Id);

        builder.Property(r => r.Descricao).HasMaxLength(200).IsRequired();
        builder.Property(r => r.ValorAnual).HasPrecision(12, 2).IsRequired();

        // A description may repeat across budgets, but saving two equal descriptions in one budget
        // fails.
        builder.HasIndex(r => new { r.OrcamentoId, r.Descricao }).IsUnique();
    }
}
