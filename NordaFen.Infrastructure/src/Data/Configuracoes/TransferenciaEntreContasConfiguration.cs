/*
 * Maps transfers between accounts onto the transferencias_entre_contas table, with required date,
 * source, target and amount columns. Each transfer belongs to a condominium through a
 * shadow-navigation foreign key, and is indexed for lookups by condominium and date.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class TransferenciaEntreContasConfiguration
    : IEntityTypeConfiguration<TransferenciaEntreContas>
{
    public void Configure(EntityTypeBuilder<TransferenciaEntreContas> builder)
    {
        builder.ToTable("transferencias_entre_contas");
        builder.HasKey(t => t.Id);
        builder.Property(t => t.Data).IsRequired();
        // De and Para are stored as integer columns, so renumbering their underlying values would
        // change the meaning of rows already saved.
        builder.Property(t => t.De).HasConversion<int>().IsRequired();
        builder.Property(t => t.Para).HasConversion<int>().IsRequired();
        // Precision 12 with scale 2 allows at most 10 integer digits, so the largest amount is
        // 9999999999.99.
        builder.Property(t => t.Valor).HasPrecision(12, 2).IsRequired();
        builder.Property(t => t.Descricao).HasMaxLength(200);
        builder.Property(t => t.Anulada).IsRequired();

        // No navigation property exists on either side, and deleting a Condominio also deletes all
        // of its transfers.
        builder.HasOne<Condominio>()
            .WithMany()
            .HasForeignKey(t => t.CondominioId)
            .OnDelete(DeleteBehavior.Cascade);

        // The composite index puts CondominioId first, so it helps queries that filter by
        // condominium and then by date range, but not queries on date alone.
        builder.HasIndex(t => new { t.CondominioId, t.Data });
    }
}
