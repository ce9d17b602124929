/*
 * Maps votes to the votos table, storing the vote direction as an int and the weight in the same
 * decimal form used for attendances.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Assembleias;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class VotoConfiguration : IEntityTypeConfiguration<Voto>
{
    public void Configure(EntityTypeBuilder<Voto> builder)
    {
        builder.ToTable("votos");
        builder.HasKey(v => v.Id);

        builder.Property(v => v.Designacao).HasMaxLength(50).IsRequired();
        builder.Property(v => v.Sentido).HasConversion<int>().IsRequired();
        builder.Property(v => v.Permilagem).HasConversion(p => p.Valor, valor => new Domain.Comum.Permilagem(valor)).HasPrecision(8, 4).IsRequired();

        // A fraction can vote only once on each resolution, and a second vote for the same pair
        // fails on save.
        builder.HasIndex(v => new { v.DeliberacaoId, v.FracaoId }).IsUnique();
    }
}
