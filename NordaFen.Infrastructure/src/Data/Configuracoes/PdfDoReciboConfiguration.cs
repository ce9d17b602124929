using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Infrastructure.Recibos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento do BLOB do PDF do recibo, um por pagamento. RESTRICT: o pagamento não pode ser
/// eliminado enquanto tiver PDF. As colunas dos blobs (Original, e as gémeas Anulado/Corrigido)
/// guardam-se a par das datas EmitidoEm/AnuladoEm/CorrigidoEm; o <c>Actual</c> é derivado e não
/// é mapeado.
/// </summary>
public sealed class PdfDoReciboConfiguration : IEntityTypeConfiguration<PdfDoRecibo>
{
    public void Configure(EntityTypeBuilder<PdfDoRecibo> builder)
    {
        builder.ToTable("pdfs_dos_recibos");
        // The key is also the foreign key, so a payment can have at most one PDF row.
        builder.HasKey(p => p.PagamentoId); // chave partilhada: um (único) PDF por pagamento

        builder.Property(p => p.Original).IsRequired();
        builder.Property(p => p.EmitidoEm).IsRequired();

        builder.Property(p => p.Anulado);
        builder.Property(p => p.AnuladoEm);
        builder.Property(p => p.Corrigido);
        builder.Property(p => p.CorrigidoEm);

        // Actual is derived from the stored blobs and is not mapped.
        builder.Ignore(p => p.Actual);

        // One-to-one without navigations; Restrict stops the payment from being deleted while its
        // PDF exists.
        builder.HasOne<Pagamento>()
            .WithOne()
            .HasForeignKey<PdfDoRecibo>(p => p.PagamentoId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
