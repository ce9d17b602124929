using Npgsql;

namespace NordaFen.Tests.PostgreSql;

/// <summary>
/// O servidor PostgreSQL dos testes: NORDAFEN_POSTGRES traz a cadeia de ligação sem base de dados
/// (o .ci/postgres.sh arranca o servidor e exporta-a). Cada uso tem uma base nova, que se apaga no fim.
/// </summary>
public static class BaseDeEnsaioPostgreSql
{
    public const string Variavel = "NORDAFEN_POSTGRES";

    public static string? Servidor => Environment.GetEnvironmentVariable(Variavel) is { Length: > 0 } s ? s : null;

    /// <summary>A cadeia de ligação a uma base ainda por criar (as migrações criam-na).</summary>
    public static string Nova() =>
        new NpgsqlConnectionStringBuilder(Servidor) { Database = $"nordafen_ensaio_{Guid.NewGuid():N}" }.ConnectionString;

    public static async Task ApagarAsync(string ligacao)
    {
        var nome = new NpgsqlConnectionStringBuilder(ligacao).Database;
        NpgsqlConnection.ClearAllPools();
        await using var ligacaoAoServidor = new NpgsqlConnection(
            new NpgsqlConnectionStringBuilder(Servidor) { Database = "postgres" }.ConnectionString);
        await ligacaoAoServidor.OpenAsync();
        await using var comando = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{nome}\" WITH (FORCE)", ligacaoAoServidor);
        await comando.ExecuteNonQueryAsync();
    }
}

/// <summary>Um teste que só corre com um servidor PostgreSQL (<see cref="BaseDeEnsaioPostgreSql.Variavel"/>).</summary>
public sealed class FactoEmPostgreSqlAttribute : FactAttribute
{
    public FactoEmPostgreSqlAttribute()
    {
        if (BaseDeEnsaioPostgreSql.Servidor is null)
            Skip = $"Sem servidor PostgreSQL: {BaseDeEnsaioPostgreSql.Variavel} não está definida.";
    }
}
