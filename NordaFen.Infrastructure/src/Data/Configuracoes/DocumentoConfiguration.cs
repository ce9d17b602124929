/*
 * Maps document metadata to the documentos table, where each document belongs to one condominium
 * and one document type, with an index on condominium and date for per-condominium listings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Documentos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class DocumentoConfiguration : IEntityTypeConfiguration<Documento>
{
    public void Configure(EntityTypeBuilder<Documento> builder)
    {
        builder.ToTable("documentos");
        builder.HasKey(d => d.Id);

        // Title and file name lengths come from constants on Documento, which keeps the columns in
        // step with them.
        builder.Property(d => d.Titulo).HasMaxLength(Documento.TamanhoDoTitulo).IsRequired();
        builder.Property(d => d.Data).IsRequired();
        builder.Property(d => d.VisivelAosCondominos).IsRequired();
        builder.Property(d => d.NomeDoFicheiro).HasMaxLength(Documento.TamanhoDoNomeDoFicheiro).IsRequired();
        builder.Property(d => d.TipoDeConteudo).HasMaxLength(50).IsRequired();
        builder.Property(d => d.Tamanho).IsRequired();
        builder.Property(d => d.CarregadoEm).IsRequired();

        builder.HasIndex(d => new { d.CondominioId, d.Data });

        // Deleting a condominium deletes its documents, and the cascade in
        // ConteudoDoDocumentoConfiguration then removes their bytes too.
        builder.HasOne<Condominio>().WithMany()
            .HasForeignKey(d => d.CondominioId).OnDelete(DeleteBehavior.Cascade);

        // A document type still used by any document cannot be deleted.
        builder.HasOne<TipoDeDocumento>().WithMany()
            .HasForeignKey(d => d.TipoId).OnDelete(DeleteBehavior.Restrict);
    }
}
