using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Condominos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento da <see cref="Titularidade"/>. A relação com a fração é configurada do lado da
/// fração (cascata). O condómino é ligado com RESTRICT: a eliminação do condómino é recusada
/// enquanto houver titularidades.
/// Unicidade sobre (FracaoId, Desde): a mesma fração não pode ter duas titularidades iniciadas no
/// mesmo dia. Índice parcial: no máximo um titular em curso por fração.
/// </summary>
public sealed class TitularidadeConfiguration : IEntityTypeConfiguration<Titularidade>
{
    public void Configure(EntityTypeBuilder<Titularidade> builder)
    {
        builder.ToTable("titularidades");
        builder.HasKey(t => t.Id);

        builder.Property(t => t.Desde).IsRequired();
        builder.Property(t => t.Ate);
        // EmCurso has no column; in storage an ongoing ownership is one with a null "ate".
        builder.Ignore(t => t.EmCurso);
        builder.HasOne<Condomino>()
            .WithMany().HasForeignKey(t => t.CondominoId).OnDelete(DeleteBehavior.Restrict);

        // Two ownerships of the same unit cannot share a start date.
        builder.HasIndex(t => new { t.FracaoId, t.Desde })
            .IsUnique();
        // Partial unique index: at most one row with a null end date per unit, that is one current
        // owner.
        builder.HasIndex(t => t.FracaoId)
            .IsUnique()
            .HasFilter("ate IS NULL")
            .HasDatabaseName("ix_titularidades_em_curso");
        // Supports the Restrict check and lookups by owner, which the composite indexes do not
        // cover because FracaoId leads them.
        builder.HasIndex(t => t.CondominoId);
    }
}
