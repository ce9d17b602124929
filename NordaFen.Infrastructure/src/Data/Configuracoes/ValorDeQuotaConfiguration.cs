/*
 * Maps the quota amounts in force for a condominium from a given date onto the valores_de_quota
 * table. Both amounts are stored to two decimal places.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class ValorDeQuotaConfiguration : IEntityTypeConfiguration<ValorDeQuota>
{
    public void Configure(EntityTypeBuilder<ValorDeQuota> builder)
    {
        builder.ToTable("valores_de_quota");
        builder.HasKey(v => v.Id);
        builder.Property(v => v.Desde).IsRequired();
        builder.Property(v => v.Quota).HasPrecision(12, 2).IsRequired();
        builder.Property(v => v.FundoDeReserva).HasPrecision(12, 2).IsRequired();
        // TotalMensal has no column, so its value is never saved or read back.
        builder.Ignore(v => v.TotalMensal);
        // Only one row may exist for each condominium and Desde date, and a second insert with the
        // same pair fails.
        builder.HasIndex(v => new { v.CondominioId, v.Desde }).IsUnique();
    }
}
