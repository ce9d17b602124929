/*
 * Maps the Condominio aggregate to the condominios table for Entity Framework Core. Nif and Iban
 * value objects are stored as strings, and the Fracoes, Contas and ValoresDeQuota collections hang
 * off it by CondominioId with cascading deletes. Those collections are filled through their
 * backing fields, and the two permilage properties are kept out of the schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class CondominioConfiguration : IEntityTypeConfiguration<Condominio>
{
    public void Configure(EntityTypeBuilder<Condominio> builder)
    {
        builder.ToTable("condominios");
        builder.HasKey(c => c.Id);

        builder.Property(c => c.Nome).HasMaxLength(200).IsRequired();
        builder.Property(c => c.Morada).HasMaxLength(400).IsRequired();
        // Writes the value object's Valor, or null, and rebuilds it on read through Nif.Criar, so
        // stored text goes through the same factory as newly created values.
        builder.Property(c => c.Nif)
            .HasConversion(nif => nif == null ? null : nif.Value.Valor, valor => valor == null ? null : (Domain.Comum.Nif?)Domain.Comum.Nif.Criar(valor))
            .HasMaxLength(9);
        // Precision 5 with scale 4 allows values up to 9.9999, for example 0.1000.
        builder.Property(c => c.PercentagemFundoReserva).HasPrecision(5, 4).IsRequired();
        builder.Property(c => c.FundoDeReservaNaDoNoArranque).HasPrecision(12, 2).IsRequired();
        builder.Property(c => c.Iban)
            .HasConversion(iban => iban == null ? null : iban.Value.Valor, valor => valor == null ? null : (Domain.Comum.Iban?)Domain.Comum.Iban.Criar(valor))
            .HasMaxLength(34);

        // The raw filter names the column nif, so it depends on the column really having that
        // name; rows without a Nif are left out of the check, and any number of them may exist.
        builder.HasIndex(c => c.Nif).IsUnique().HasFilter("nif IS NOT NULL");

        // Coleções encapsuladas: EF preenche os campos directamente.
        builder.Metadata.FindNavigation(nameof(Condominio.Fracoes))!
            .SetPropertyAccessMode(PropertyAccessMode.Field);
        // Deleting a Condominio also deletes its Fracoes, Contas and ValoresDeQuota rows in the
        // database.
        builder.HasMany(c => c.Fracoes).WithOne().HasForeignKey(f => f.CondominioId).OnDelete(DeleteBehavior.Cascade);

        builder.Property(c => c.DataDeConstituicao);
        builder.Property(c => c.DataDeArranque);
        // Stored as the integer value of each member, so renumbering members would change what
        // existing rows mean.
        builder.Property(c => c.Regime).HasConversion<int>().IsRequired();
        // FindNavigation returns null if the navigation isn't in the model yet, and the ! then
        // makes model building throw.
        builder.Metadata.FindNavigation(nameof(Condominio.Contas))!
            .SetPropertyAccessMode(PropertyAccessMode.Field);
        builder.HasMany(c => c.Contas).WithOne().HasForeignKey(c => c.CondominioId).OnDelete(DeleteBehavior.Cascade);
        builder.HasMany(c => c.ValoresDeQuota).WithOne().HasForeignKey(v => v.CondominioId).OnDelete(DeleteBehavior.Cascade);
        builder.Metadata.FindNavigation(nameof(Condominio.ValoresDeQuota))!
            .SetPropertyAccessMode(PropertyAccessMode.Field);

        // Not mapped, so these have no column and can't be used in queries translated to SQL.
        builder.Ignore(c => c.PermilagemAtribuida);
        builder.Ignore(c => c.PermilagensFechadas);
    }
}
