/*
 * Maps Imputacao, the part of a Pagamento allocated to an Encargo, keyed by the payment and
 * Encargo pair so that each pair appears only once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.ContasCorrentes;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class ImputacaoConfiguration : IEntityTypeConfiguration<Imputacao>
{
    public void Configure(EntityTypeBuilder<Imputacao> builder)
    {
        builder.ToTable("imputacoes");
        builder.HasKey(i => new { i.PagamentoId, i.EncargoId });

        builder.Property(i => i.Valor).HasPrecision(12, 2).IsRequired();

        // Deleting a payment deletes its allocations.
        builder.HasOne<Pagamento>().WithMany(p => p.Imputacoes)
            .HasForeignKey(i => i.PagamentoId).OnDelete(DeleteBehavior.Cascade);

        // An Encargo that has allocations cannot be deleted.
        builder.HasOne<Encargo>().WithMany()
            .HasForeignKey(i => i.EncargoId).OnDelete(DeleteBehavior.Restrict);

        // The key starts with PagamentoId, so this index is what serves lookups by Encargo alone.
        builder.HasIndex(i => i.EncargoId);
    }
}
