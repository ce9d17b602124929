/*
 * Maps Deliberacao to the deliberacoes table. Vote counts and the outcome are worked out from the
 * Votos collection, so they are not stored. Votes are deleted with their resolution, and each
 * resolution points at exactly one agenda point.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Assembleias;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class DeliberacaoConfiguration : IEntityTypeConfiguration<Deliberacao>
{
    public void Configure(EntityTypeBuilder<Deliberacao> builder)
    {
        builder.ToTable("deliberacoes");
        builder.HasKey(d => d.Id);

        builder.Property(d => d.NumeroDoPonto).IsRequired();
        builder.Property(d => d.MaioriaExigida).HasConversion<int>().IsRequired();
        builder.Property(d => d.Texto).HasMaxLength(2000).IsRequired();

        builder.Ignore(d => d.AFavor);
        builder.Ignore(d => d.Contra);
        builder.Ignore(d => d.Abstencao);
        builder.Ignore(d => d.Votada);
        builder.Ignore(d => d.Aprovada);

        // The null-forgiving lookup means renaming Votos makes model building fail here.
        builder.Metadata.FindNavigation(nameof(Deliberacao.Votos))!.SetPropertyAccessMode(PropertyAccessMode.Field);
        builder.HasMany<Voto>(d => d.Votos).WithOne().HasForeignKey(v => v.DeliberacaoId).OnDelete(DeleteBehavior.Cascade);

        // Restrict blocks deleting an agenda point while a resolution still refers to it.
        builder.HasOne<PontoDaOrdemDeTrabalhos>().WithMany().HasForeignKey(d => d.PontoId).OnDelete(DeleteBehavior.Restrict);

        // The unique index allows at most one resolution per agenda point.
        builder.HasIndex(d => d.PontoId).IsUnique();
    }
}
