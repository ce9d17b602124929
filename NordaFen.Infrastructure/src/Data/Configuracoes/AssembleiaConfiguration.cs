/*
 * Maps Assembleia to the assembleias table and stores its enums as integers. It wires the three
 * child collections (points, attendances and resolutions) so EF loads them through backing fields
 * and deletes them together with the meeting. Computed totals are left out of the table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Assembleias;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class AssembleiaConfiguration : IEntityTypeConfiguration<Assembleia>
{
    public void Configure(EntityTypeBuilder<Assembleia> builder)
    {
        builder.ToTable("assembleias");
        builder.HasKey(a => a.Id);

        builder.Property(a => a.Tipo).HasConversion<int>().IsRequired();
        builder.Property(a => a.Estado).HasConversion<int>().IsRequired();
        // A nullable enum is mapped to a nullable int, so a null property value stays null in the
        // column.
        builder.Property(a => a.ConvocacaoUtilizada).HasConversion<int?>();

        builder.Property(a => a.Data).IsRequired();
        builder.Property(a => a.Hora).IsRequired();
        builder.Property(a => a.DataDaConvocatoria).IsRequired();
        builder.Property(a => a.Local).HasMaxLength(200).IsRequired();

        // campos calculados — não se persistem
        builder.Ignore(a => a.Realizada);
        builder.Ignore(a => a.PermilagemPresente);

        // EF materializa as coleções privadas por reflexão
        foreach (var nav in new[] { nameof(Assembleia.Pontos), nameof(Assembleia.Presencas), nameof(Assembleia.Deliberacoes) })
            builder.Metadata.FindNavigation(nav)!.SetPropertyAccessMode(PropertyAccessMode.Field);

        // WithOne() has no back navigation, so children reach their meeting only through
        // AssembleiaId, and deleting a meeting cascades to all three tables.
        builder.HasMany<PontoDaOrdemDeTrabalhos>(a => a.Pontos).WithOne().HasForeignKey(p => p.AssembleiaId).OnDelete(DeleteBehavior.Cascade);
        builder.HasMany<Presenca>(a => a.Presencas).WithOne().HasForeignKey(p => p.AssembleiaId).OnDelete(DeleteBehavior.Cascade);
        builder.HasMany<Deliberacao>(a => a.Deliberacoes).WithOne().HasForeignKey(d => d.AssembleiaId).OnDelete(DeleteBehavior.Cascade);

        // The index is not unique, so a condominium may hold several meetings on the same date.
        builder.HasIndex(a => new { a.CondominioId, a.Data });
    }
}
