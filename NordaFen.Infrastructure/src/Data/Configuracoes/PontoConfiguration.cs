/*
 * Maps agenda points to their table, with the subject capped at 500 characters. The link to the
 * meeting is configured from the Assembleia side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Assembleias;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class PontoConfiguration : IEntityTypeConfiguration<PontoDaOrdemDeTrabalhos>
{
    public void Configure(EntityTypeBuilder<PontoDaOrdemDeTrabalhos> builder)
    {
        builder.ToTable("pontos_da_ordem_de_trabalhos");
        builder.HasKey(p => p.Id);

        builder.Property(p => p.Numero).IsRequired();
        builder.Property(p => p.Assunto).HasMaxLength(500).IsRequired();
        builder.Property(p => p.MaioriaExigida).HasConversion<int>().IsRequired();

        // Numbers are unique within one meeting only, so point 3 may exist in two different
        // meetings but not twice in the same one.
        builder.HasIndex(p => new { p.AssembleiaId, p.Numero }).IsUnique();
    }
}
