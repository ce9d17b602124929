/*
 * Builds the infrastructure services over a PostgreSQL database that does not exist yet, applies
 * every migration, and then checks three things: the provider is Npgsql, no migration is left
 * pending, and the model has no changes that the migrations lack. The finally block drops the
 * database whether or not the asserts pass.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Application.Comum;
using NordaFen.Infrastructure;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Tests.PostgreSql;

public sealed class MigracoesPostgreSqlTests
{
    [FactoEmPostgreSql]
    public async Task Migrate_numa_base_vazia_cria_o_modelo_actual_sem_alteracoes_pendentes()
    {
        // Nova only produces a connection string with a unique database name, and MigrateAsync is
        // what creates that database.
        var ligacao = BaseDeEnsaioPostgreSql.Nova();
        var configuracao = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:NordaFen"] = ligacao })
            .Build();
        await using var servicos = new ServiceCollection()
            .AddSingleton<ICondominioAtual>(new SemCondominio())
            .AddInfrastructure(configuracao)
            .BuildServiceProvider();
        try
        {
            await using var ambito = servicos.CreateAsyncScope();
            var db = ambito.ServiceProvider.GetRequiredService<NordaFenDbContext>();
            await db.Database.MigrateAsync();

            Assert.True(db.Database.IsNpgsql());
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
            Assert.False(db.Database.HasPendingModelChanges());
        }
        finally
        {
            // ApagarAsync forces the drop even if pooled connections are still open.
            await BaseDeEnsaioPostgreSql.ApagarAsync(ligacao);
        }
    }

    private sealed class SemCondominio : ICondominioAtual
    {
        public Guid Id => Guid.Empty;
    }
}
