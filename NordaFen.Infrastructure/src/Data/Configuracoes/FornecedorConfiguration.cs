using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Despesas;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento do FORNECEDOR. O NIF (opcional) é guardado na coluna física <c>nif</c>, convertido
/// de/para o seu valor em texto. Unicidade (condomínio, nome).
/// </summary>
public sealed class FornecedorConfiguration : IEntityTypeConfiguration<Fornecedor>
{
    public void Configure(EntityTypeBuilder<Fornecedor> builder)
    {
        builder.ToTable("fornecedores");
        builder.HasKey(f => f.Id);

        builder.Property(f => f.Nome).HasMaxLength(200).IsRequired();
        builder.Property(f => f.Email).HasMaxLength(200);
        builder.Property(f => f.Telefone).HasMaxLength(40);
        builder.Property(f => f.Activo).IsRequired();
        builder.Property(f => f.Nif)
            .HasConversion(v => v == null ? null : v.Value.Valor, v => v == null ? null : (Nif?)Nif.Criar(v))
            .HasMaxLength(9)
            .HasColumnName("nif");

        // A supplier name may repeat across condominiums but not within one; deactivating a
        // supplier does not free its name.
        builder.HasIndex(f => new { f.CondominioId, f.Nome }).IsUnique();
    }
}
