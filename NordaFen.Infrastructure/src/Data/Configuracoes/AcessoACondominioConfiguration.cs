/*
 * Maps the link between a user and a condominium to the acessos_a_condominios table, with one row
 * per user and condominium pair. Removing the user or the condominium deletes the row in the
 * database, while removing the linked Condomino only clears CondominoId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Condominos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class AcessoACondominioConfiguration : IEntityTypeConfiguration<AcessoACondominio>
{
    public void Configure(EntityTypeBuilder<AcessoACondominio> builder)
    {
        builder.ToTable("acessos_a_condominios");
        // The composite key rejects a second row for the same user and condominium, so a user's
        // role there is changed by updating the row.
        builder.HasKey(a => new { a.UtilizadorId, a.CondominioId });

        // The enum is stored as its integer value, so renumbering its members changes the meaning
        // of rows already saved.
        builder.Property(a => a.Papel).HasConversion<int>().IsRequired();

        builder.HasOne(a => a.Utilizador)
            .WithMany(u => u.Acessos)
            .HasForeignKey(a => a.UtilizadorId)
            .OnDelete(DeleteBehavior.Cascade)
            .HasConstraintName("fk_acessos_a_condominios_utilizadores_utilizador_id");

        builder.HasOne<Condominio>(a => a.Condominio)
            .WithMany()
            .HasForeignKey(a => a.CondominioId)
            .OnDelete(DeleteBehavior.Cascade);

        // SetNull keeps the access row when the Condomino is deleted and only empties the link.
        builder.HasOne<Condomino>(a => a.Condomino)
            .WithMany()
            .HasForeignKey(a => a.CondominoId)
            .OnDelete(DeleteBehavior.SetNull);

        builder.Property(a => a.ConvidadoEm);
    }
}
