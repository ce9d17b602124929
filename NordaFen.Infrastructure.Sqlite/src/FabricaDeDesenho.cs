using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using NordaFen.Application.Comum;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Sqlite;

/// <summary>
/// Permite que ferramentas de design-time (<c>dotnet ef migrations add</c>) criem o DbContext
/// sem subir a aplicação inteira.
/// </summary>
public sealed class FabricaDeDesenho : IDesignTimeDbContextFactory<NordaFenDbContext>
{
    public NordaFenDbContext CreateDbContext(string[] args)
    {
        // The connection string points at a local file, so no real database configuration is read
        // at design time.
        var options = new DbContextOptionsBuilder<NordaFenDbContext>()
            .UseSqlite("Data Source=desenho.db", sqlite =>
            {
                // Migrations are generated into this assembly, which keeps them with the SQLite
                // provider instead of the assembly that defines NordaFenDbContext.
                sqlite.MigrationsAssembly("NordaFen.Infrastructure.Sqlite");
            })
            .UseSnakeCaseNamingConvention()
            .Options;

        return new NordaFenDbContext(options, new SemCondominio());
    }

    /// <summary>
    /// Stands in for the selected condominium, since at design time no condominium is chosen.
    /// </summary>
    private sealed class SemCondominio : ICondominioAtual
    {
        public Guid Id => Guid.Empty;
    }
}
