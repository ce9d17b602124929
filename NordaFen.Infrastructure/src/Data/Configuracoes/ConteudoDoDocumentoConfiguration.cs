/*
 * Stores each Documento's file bytes in a separate table whose primary key is also the foreign key
 * to that Documento, so each document has at most one content row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Documentos;
using NordaFen.Infrastructure.Documentos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class ConteudoDoDocumentoConfiguration : IEntityTypeConfiguration<ConteudoDoDocumento>
{
    public void Configure(EntityTypeBuilder<ConteudoDoDocumento> builder)
    {
        builder.ToTable("conteudos_dos_documentos");
        builder.HasKey(c => c.DocumentoId);

        builder.Property(c => c.Bytes).IsRequired();

        // Cascade: deleting the document also removes its bytes.
        builder.HasOne<Documento>().WithOne()
            .HasForeignKey<ConteudoDoDocumento>(c => c.DocumentoId).OnDelete(DeleteBehavior.Cascade);
    }
}
