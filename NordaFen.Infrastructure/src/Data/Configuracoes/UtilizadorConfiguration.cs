/*
 * Maps the application user and the Guid-keyed ASP.NET Core Identity claim, login and token
 * entities onto their own table names. It also adds the extra user columns and the indexes used to
 * find users by invitation value, normalized name and normalized email. Only table names change
 * for the claim, login and token entities, so their keys and columns stay as Identity defines
 * them.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Infrastructure.Autenticacao;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class UtilizadorConfiguration : IEntityTypeConfiguration<Utilizador>
{
    public void Configure(EntityTypeBuilder<Utilizador> builder)
    {
        builder.ToTable("utilizadores");
        builder.Property(u => u.Nome).HasMaxLength(200).IsRequired();
        // ResumoDoConvite is optional and limited to 64 characters, and ConviteExpira is mapped
        // with no extra constraints.
        builder.Property(u => u.ResumoDoConvite).HasMaxLength(64);
        builder.Property(u => u.ConviteExpira);
        // This index is not unique, so several users may hold the same ResumoDoConvite value,
        // including null.
        builder.HasIndex(u => u.ResumoDoConvite);
        // Because this index is unique, inserting a second user with the same normalized user name
        // fails at the database, whereas the email index below allows duplicates.
        builder.HasIndex(u => u.NormalizedUserName).IsUnique()
            .HasDatabaseName("ix_utilizadores_nome_normalizado");
        builder.HasIndex(u => u.NormalizedEmail)
            .HasDatabaseName("ix_utilizadores_email_normalizado");
    }
}

public sealed class UtilizadorClaimConfiguration : IEntityTypeConfiguration<IdentityUserClaim<Guid>>
{
    public void Configure(EntityTypeBuilder<IdentityUserClaim<Guid>> builder)
    {
        builder.ToTable("utilizadores_claims");
    }
}

public sealed class UtilizadorLoginConfiguration : IEntityTypeConfiguration<IdentityUserLogin<Guid>>
{
    public void Configure(EntityTypeBuilder<IdentityUserLogin<Guid>> builder)
    {
        builder.ToTable("utilizadores_logins");
    }
}

public sealed class UtilizadorTokenConfiguration : IEntityTypeConfiguration<IdentityUserToken<Guid>>
{
    public void Configure(EntityTypeBuilder<IdentityUserToken<Guid>> builder)
    {
        builder.ToTable("utilizadores_tokens");
    }
}
