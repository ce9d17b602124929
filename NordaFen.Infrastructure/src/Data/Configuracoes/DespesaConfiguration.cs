/*
 * Maps Despesa to the despesas table, storing Valor as decimal(12,2) and the payment account enum
 * as a nullable integer, and links each expense to a budget line and a supplier with different
 * delete rules.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Despesas;
using NordaFen.Domain.Orcamentos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class DespesaConfiguration : IEntityTypeConfiguration<Despesa>
{
    public void Configure(EntityTypeBuilder<Despesa> builder)
    {
        builder.ToTable("despesas");
        builder.HasKey(d => d.Id);

        builder.Property(d => d.Data).IsRequired();
        builder.Property(d => d.FornecedorId).IsRequired();
        builder.Property(d => d.Descricao).HasMaxLength(300).IsRequired();
        builder.Property(d => d.Documento).HasMaxLength(60);
        // Precision 12 with scale 2 allows at most ten digits before the decimal point, so the
        // largest value is 9,999,999,999.99.
        builder.Property(d => d.Valor).HasPrecision(12, 2).IsRequired();
        builder.Property(d => d.Paga).IsRequired();
        builder.Property(d => d.DataDePagamento);
        builder.Property(d => d.Anulada).IsRequired();
        // Stored as the enum's integer value, and null when no account is set.
        builder.Property(d => d.ContaDePagamento).HasConversion<int?>();
        builder.Property(d => d.Obra).IsRequired();
        builder.Property(d => d.NumeroDaActa).HasMaxLength(30);
        builder.Property(d => d.DataDaActa);

        // Propriedades derivadas — calculadas no domínio, não persistidas.
        builder.Ignore(d => d.ForaDoOrcamento);
        builder.Ignore(d => d.Conta);

        // Deleting a budget line keeps its expenses and sets their RubricaId to null.
        builder.HasOne<RubricaDoOrcamento>().WithMany()
            .HasForeignKey(d => d.RubricaId).OnDelete(DeleteBehavior.SetNull);

        // A supplier that has recorded expenses cannot be deleted.
        builder.HasOne<Fornecedor>().WithMany()
            .HasForeignKey(d => d.FornecedorId).OnDelete(DeleteBehavior.Restrict);

        // Supports queries that filter a condominium's expenses by date.
        builder.HasIndex(d => new { d.CondominioId, d.Data });
        builder.HasIndex(d => d.RubricaId);
        builder.HasIndex(d => d.FornecedorId);
    }
}
