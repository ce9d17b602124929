/*
 * Maps attendance records to the presencas table and blocks deleting a fraction that still has
 * attendances. Each fraction is recorded at most once per meeting.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Assembleias;
using NordaFen.Domain.Condominios;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class PresencaConfiguration : IEntityTypeConfiguration<Presenca>
{
    public void Configure(EntityTypeBuilder<Presenca> builder)
    {
        builder.ToTable("presencas");
        builder.HasKey(p => p.Id);

        builder.Property(p => p.Designacao).HasMaxLength(50).IsRequired();
        builder.Property(p => p.PorProcuracao).IsRequired();
        // The Permilagem value object is saved as its Valor and rebuilt through its constructor on
        // read. Precision 8 with scale 4 fits values up to 9999.9999.
        builder.Property(p => p.Permilagem).HasConversion(v => v.Valor, valor => new Domain.Comum.Permilagem(valor)).HasPrecision(8, 4).IsRequired();

        builder.HasOne<Fracao>().WithMany().HasForeignKey(p => p.FracaoId).OnDelete(DeleteBehavior.Restrict);

        builder.HasIndex(p => new { p.AssembleiaId, p.FracaoId }).IsUnique();
    }
}
