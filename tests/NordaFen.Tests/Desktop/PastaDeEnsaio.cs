using Microsoft.Data.Sqlite;
using NordaFen.Desktop;

namespace NordaFen.Tests.Desktop;

/// <summary>
/// Aponta a pasta de dados da secretaria (<see cref="PastaDeDados.Variavel"/>) para uma pasta
/// temporária, e apaga-a no fim. Os testes que a usam ficam na colecção "Pasta de dados", um de
/// cada vez, porque a variável é do processo.
/// </summary>
public sealed class PastaDeEnsaio : IDisposable
{
    public string Caminho { get; } = Directory.CreateTempSubdirectory("nordafen-secretaria-").FullName;

    public PastaDeEnsaio() => Environment.SetEnvironmentVariable(PastaDeDados.Variavel, Caminho);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(PastaDeDados.Variavel, null);
        SqliteConnection.ClearAllPools();
        Directory.Delete(Caminho, recursive: true);
    }
}

[CollectionDefinition("Pasta de dados", DisableParallelization = true)]
public sealed class ColeccaoDaPastaDeDados;
