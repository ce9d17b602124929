/*
 * Maps Conta to the contas table, stores Tipo as an integer and keeps Designacao out of the
 * schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class ContaConfiguration : IEntityTypeConfiguration<Conta>
{
    public void Configure(EntityTypeBuilder<Conta> builder)
    {
        builder.ToTable("contas");
        builder.HasKey(c => c.Id);

        builder.Property(c => c.Tipo).HasConversion<int>().IsRequired();
        builder.Property(c => c.SaldoInicial).HasPrecision(12, 2).IsRequired();

        builder.Ignore(c => c.Designacao);
        // Allows at most one conta of each Tipo per condominio; saving a duplicate fails in the
        // database.
        builder.HasIndex(c => new { c.CondominioId, c.Tipo }).IsUnique();
    }
}
