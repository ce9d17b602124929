/*
 * Maps Pagamento to the pagamentos table. Amounts are stored as decimal(12,2) and enums as
 * integers, and receipt lines and overdue debts go in JSON columns of the same row. A fraction or
 * payer cannot be deleted while payments reference them, and receipt numbers are unique per
 * condominium and year.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Condominos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class PagamentoConfiguration : IEntityTypeConfiguration<Pagamento>
{
    public void Configure(EntityTypeBuilder<Pagamento> builder)
    {
        builder.ToTable("pagamentos");
        builder.HasKey(p => p.Id);

        builder.Property(p => p.Valor).HasPrecision(12, 2).IsRequired();
        builder.Property(p => p.Data).IsRequired();
        // Modo and Conta are stored as integer enum values, so renumbering those enums changes
        // what existing rows mean.
        builder.Property(p => p.Modo).HasConversion<int>().IsRequired();
        builder.Property(p => p.Referencia).HasMaxLength(100);
        builder.Property(p => p.AnoDoRecibo);
        builder.Property(p => p.NumeroDoRecibo);
        builder.Property(p => p.Conta).HasConversion<int>().IsRequired();
        builder.Property(p => p.NomeDoPagador).HasMaxLength(200);
        builder.Property(p => p.NifDoPagador).HasMaxLength(9);
        builder.Property(p => p.Anulado).IsRequired();
        builder.Property(p => p.MotivoDaAnulacao).HasMaxLength(300);
        builder.Property(p => p.DeAbertura).IsRequired();
        builder.Property(p => p.DataOriginal);
        builder.Property(p => p.DataCorrigidaEm);
        builder.Property(p => p.Referente).HasMaxLength(200);

        // Propriedades calculadas — não persistidas.
        builder.Ignore(p => p.ValorImputado);
        builder.Ignore(p => p.PorImputar);
        builder.Ignore(p => p.Recibo);

        builder.OwnsMany(p => p.LinhasDoRecibo, linhas =>
        {
            // The lines are stored in one JSON column of the payment row rather than in a separate
            // table, holding Descricao and Valor for each line.
            linhas.ToJson("linhas_do_recibo");
            linhas.Property(l => l.Descricao);
            linhas.Property(l => l.Valor);
        });
        // Field access makes EF read and write the collection's backing field instead of going
        // through the property.
        builder.Metadata.FindNavigation(nameof(Pagamento.LinhasDoRecibo))!
            .SetPropertyAccessMode(PropertyAccessMode.Field);

        builder.OwnsMany(p => p.DividasEmAtraso, dividas =>
        {
            // Same JSON storage for overdue debts, in their own column.
            dividas.ToJson("dividas_em_atraso");
            dividas.Property(l => l.Descricao);
            dividas.Property(l => l.Valor);
        });
        builder.Metadata.FindNavigation(nameof(Pagamento.DividasEmAtraso))!
            .SetPropertyAccessMode(PropertyAccessMode.Field);

        // A fraction that has payments cannot be deleted.
        builder.HasOne<Fracao>().WithMany()
            .HasForeignKey(p => p.FracaoId).OnDelete(DeleteBehavior.Restrict);

        // Supports filtering a condominium's payments by fraction and date.
        builder.HasIndex(p => new { p.CondominioId, p.FracaoId, p.Data });

        // Quem pagou — bloqueia apagar o condómino se houver pagamentos.
        builder.HasOne<Condomino>().WithMany()
            .HasForeignKey(p => p.PagadorId).OnDelete(DeleteBehavior.Restrict);

        // Unicidade do número de recibo dentro do condomínio e do ano.
        builder.HasIndex(p => new { p.CondominioId, p.AnoDoRecibo, p.NumeroDoRecibo }).IsUnique();

        // Same field access for the Imputacoes collection, which ImputacaoConfiguration links
        // through PagamentoId.
        builder.Metadata.FindNavigation(nameof(Pagamento.Imputacoes))!
            .SetPropertyAccessMode(PropertyAccessMode.Field);
    }
}
