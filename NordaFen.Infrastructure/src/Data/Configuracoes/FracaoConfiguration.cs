using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento da <see cref="Fracao"/>. O relacionamento com as <see cref="Titularidade"/> é
/// configurado do lado da fração: obrigatório (a titularidade pertence à fração), em cascata, com
/// acesso ao campo para a navegação. A propriedade derivada <see cref="Fracao.TitularidadeAtual"/>
/// não é mapeada.
/// </summary>
public sealed class FracaoConfiguration : IEntityTypeConfiguration<Fracao>
{
    public void Configure(EntityTypeBuilder<Fracao> builder)
    {
        builder.ToTable("fracoes");
        builder.HasKey(f => f.Id);

        builder.Property(f => f.CondominioId).IsRequired();
        builder.Property(f => f.Designacao).HasMaxLength(50).IsRequired();
        builder.Property(f => f.Tipo).HasConversion<int>().IsRequired();
        builder.Property(f => f.Andar).HasMaxLength(30);
        // The value object is flattened to its decimal; precision 8,4 allows four integer digits
        // and four decimals, e.g. 125.5000.
        builder.Property(f => f.Permilagem)
            .HasConversion(p => p.Valor, v => new Permilagem(v))
            .HasPrecision(8, 4)
            .IsRequired();
        builder.Property(f => f.CapitalSeguro).HasPrecision(14, 2);
        // AderenteAoSeguro has no column of its own; it is not persisted.
        builder.Ignore(f => f.AderenteAoSeguro);

        // Two units in different condominiums may share a designation such as "A", but not within
        // the same condominium.
        builder.HasIndex(f => new { f.CondominioId, f.Designacao }).IsUnique();

        // Titularidades em cascata.
        builder.HasMany(f => f.Titularidades)
            .WithOne().HasForeignKey(t => t.FracaoId).OnDelete(DeleteBehavior.Cascade);
        // EF reads and writes the backing field directly, so it does not go through the collection
        // property, which may expose a read-only view.
        builder.Metadata.FindNavigation(nameof(Fracao.Titularidades))!
            .SetPropertyAccessMode(PropertyAccessMode.Field);
        // Derived from the loaded ownership list and must not become a column.
        builder.Ignore(f => f.TitularidadeAtual);
    }
}
