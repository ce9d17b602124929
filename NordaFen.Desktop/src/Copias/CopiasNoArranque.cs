using Microsoft.Data.Sqlite;

namespace NordaFen.Desktop.Copias;

/// <summary>
/// O que as cópias fazem no arranque, antes de a API abrir a base de dados: repor a cópia que
/// a página deixou, e as cópias automáticas (uma por dia, e antes de cada actualização).
/// </summary>
public static class CopiasNoArranque
{
    /// <summary>A versão deste programa, a que dá nome às cópias antes de uma actualização.</summary>
    internal static string Versao => typeof(CopiasNoArranque).Assembly.GetName().Version!.ToString(3);

    public static void Aplicar(PastaDeDados dados)
    {
        if (File.Exists(dados.CopiaARepor))
        {
            Repor(dados);
        }

        // Na primeira vez ainda não há nada a copiar.
        if (!File.Exists(dados.BaseDeDados))
        {
            return;
        }

        var registo = RegistoDasCopias.Ler(dados);
        if (registo.UltimaVersao != Versao)
        {
            if (registo.UltimaVersao is not null)
            {
                Copiar(dados.BaseDeDados, Path.Combine(dados.Copias, $"antes-da-{Versao}.db"));
            }
            (registo with { UltimaVersao = Versao }).Gravar(dados);
        }

        var doDia = Path.Combine(dados.Copias, $"automatica-{DateTime.Now:yyyy-MM-dd}.db");
        if (!File.Exists(doDia))
        {
            Copiar(dados.BaseDeDados, doDia);
        }
    }

    /// <summary>
    /// A cópia deixada pela reposição passa a ser a base de dados; a que sai fica guardada como
    /// antes-de-repor. A sessão guardada vai-se: o seu token é dos dados antigos.
    /// </summary>
    private static void Repor(PastaDeDados dados)
    {
        if (File.Exists(dados.BaseDeDados))
        {
            Copiar(dados.BaseDeDados, Path.Combine(dados.Copias, $"antes-de-repor-{DateTime.Now:yyyy-MM-dd-HHmmss}.db"));
        }
        foreach (var sufixo in new[] { "", "-wal", "-shm" })
        {
            File.Delete(dados.BaseDeDados + sufixo);
        }
        File.Move(dados.CopiaARepor, dados.BaseDeDados);
        File.Delete(dados.Sessao);
    }

    /// <summary>
    /// Uma cópia coerente da base de dados, mesmo com a API a escrever nela (modo WAL): pela
    /// cópia do próprio SQLite, e num só ficheiro, sem diário à parte.
    /// </summary>
    internal static void Copiar(string origem, string destino)
    {
        using var de = Abrir(origem, SqliteOpenMode.ReadOnly);
        using var para = Abrir(destino, SqliteOpenMode.ReadWriteCreate);
        de.Open();
        para.Open();
        de.BackupDatabase(para);
        using var comando = para.CreateCommand();
        comando.CommandText = "PRAGMA journal_mode = DELETE";
        comando.ExecuteNonQuery();
    }

    /// <summary>Sem pooling: o ficheiro fica livre logo que a ligação se fecha.</summary>
    internal static SqliteConnection Abrir(string caminho, SqliteOpenMode modo) =>
        new(new SqliteConnectionStringBuilder { DataSource = caminho, Mode = modo, Pooling = false }.ToString());
}
