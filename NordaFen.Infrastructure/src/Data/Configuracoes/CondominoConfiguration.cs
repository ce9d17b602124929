/*
 * Maps Condomino to the condominos table and converts its Nif and Iban value objects to strings.
 * Each row is tied to a Condominio only by the CondominioId foreign key, with no navigation on
 * either side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Condominos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class CondominoConfiguration : IEntityTypeConfiguration<Condomino>
{
    public void Configure(EntityTypeBuilder<Condomino> builder)
    {
        builder.ToTable("condominos");
        builder.HasKey(c => c.Id);

        builder.Property(c => c.Nome).HasMaxLength(200).IsRequired();
        builder.Property(c => c.Contacto).HasMaxLength(60);
        builder.Property(c => c.Email).HasMaxLength(200);
        // The explicit name nif is the column that the raw filter on the unique index below refers
        // to.
        builder.Property(c => c.Nif)
            .HasColumnName("nif")
            .HasConversion(nif => nif == null ? null : nif.Value.Valor, valor => valor == null ? null : (Domain.Comum.Nif?)Domain.Comum.Nif.Criar(valor))
            .HasMaxLength(9);
        builder.Property(c => c.Iban)
            .HasColumnName("iban")
            .HasConversion(iban => iban == null ? null : iban.Value.Valor, valor => valor == null ? null : (Domain.Comum.Iban?)Domain.Comum.Iban.Criar(valor))
            .HasMaxLength(34);

        // Deleting a Condominio also deletes its condominos.
        builder.HasOne<Condominio>().WithMany().HasForeignKey(c => c.CondominioId).OnDelete(DeleteBehavior.Cascade);

        // The same Nif may appear in different condominios but at most once within one; rows with
        // a null Nif are not checked.
        builder.HasIndex(c => new { c.CondominioId, c.Nif }).IsUnique().HasFilter("nif IS NOT NULL");
    }
}
