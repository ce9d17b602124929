/*
 * Maps per-condominium document types to tipos_de_documento, where a name may repeat across
 * condominiums but not within one.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Documentos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class TipoDeDocumentoConfiguration : IEntityTypeConfiguration<TipoDeDocumento>
{
    public void Configure(EntityTypeBuilder<TipoDeDocumento> builder)
    {
        builder.ToTable("tipos_de_documento");
        builder.HasKey(t => t.Id);

        builder.Property(t => t.Nome).HasMaxLength(TipoDeDocumento.TamanhoDoNome).IsRequired();

        builder.HasIndex(t => new { t.CondominioId, t.Nome }).IsUnique();

        // Deleting a condominium deletes its types. A type still used by a Documento cannot be
        // deleted on its own, because DocumentoConfiguration restricts that delete.
        builder.HasOne<Condominio>().WithMany()
            .HasForeignKey(t => t.CondominioId).OnDelete(DeleteBehavior.Cascade);
    }
}
