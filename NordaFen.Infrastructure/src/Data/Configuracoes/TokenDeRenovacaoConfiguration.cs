using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Infrastructure.Autenticacao;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento do token de renovação de sessão. O servidor guarda apenas o RESUMO do valor em
/// claro (único). FK para o utilizador com nome de restrição explícito, em cascata: eliminar o
/// utilizador elimina os seus tokens.
/// </summary>
public sealed class TokenDeRenovacaoConfiguration : IEntityTypeConfiguration<TokenDeRenovacao>
{
    public void Configure(EntityTypeBuilder<TokenDeRenovacao> builder)
    {
        builder.ToTable("tokens_de_renovacao");
        builder.HasKey(t => t.Id);

        // Only the digest is stored, up to 64 characters; lookup hashes the presented value and
        // finds it through the unique index.
        builder.Property(t => t.Resumo).HasMaxLength(64).IsRequired();
        builder.HasIndex(t => t.Resumo).IsUnique();

        builder.Property(t => t.Papel).HasMaxLength(50);

        builder.HasOne(t => t.Utilizador)
            .WithMany()
            .HasForeignKey(t => t.UtilizadorId)
            .OnDelete(DeleteBehavior.Cascade)
            .HasConstraintName("fk_tokens_de_renovacao_utilizadores_utilizador_id");

        builder.HasIndex(t => t.UtilizadorId);
        // Supports queries that filter or purge tokens by expiry time.
        builder.HasIndex(t => t.Expira);
    }
}
