using System.Diagnostics;
using Microsoft.Data.Sqlite;
using NordaFen.Shared.Servicos;

namespace NordaFen.Desktop.Copias;

/// <summary>
/// As cópias de segurança da página /copias-de-seguranca: fazer uma para fora do computador,
/// ver as automáticas, ver o que tem uma cópia e repô-la (no próximo arranque, CopiasNoArranque).
/// </summary>
public sealed class CopiasDeSeguranca : ICopiasDeSeguranca
{
    private static readonly (string, string[])[] Filtros = [("Cópia de segurança", ["*.db"])];

    private readonly PastaDeDados _dados;
    private readonly JanelaPrincipal _janela;

    public CopiasDeSeguranca(PastaDeDados dados, JanelaPrincipal janela)
    {
        _dados = dados;
        _janela = janela;
    }

    public Task<EstadoDasCopias> EstadoAsync() => Task.Run(() =>
    {
        var guardadas = new DirectoryInfo(_dados.Copias).GetFiles("*.db")
            .OrderByDescending(f => f.LastWriteTime)
            .Select(f => new CopiaGuardada(f.Name, f.FullName, f.LastWriteTime, f.Length))
            .ToList();
        var temDados = File.Exists(_dados.BaseDeDados) && Condominios(_dados.BaseDeDados).Count > 0;
        return new EstadoDasCopias(RegistoDasCopias.Ler(_dados).UltimaCopiaAMao, temDados, _dados.Copias, guardadas);
    });

    /// <summary>O caminho da cópia feita, ou <c>null</c> quando se cancela o diálogo.</summary>
    public async Task<string> FazerAsync()
    {
        var caminho = await _janela.Janela!.ShowSaveFileAsync(
            "Guardar cópia de segurança", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Filtros);
        if (string.IsNullOrEmpty(caminho))
        {
            return null!;
        }
        if (Path.GetExtension(caminho).Length == 0)
        {
            caminho += ".db";
        }

        await Task.Run(() => Legivel(() => CopiasNoArranque.Copiar(_dados.BaseDeDados, caminho)));
        (RegistoDasCopias.Ler(_dados) with { UltimaCopiaAMao = DateTime.Now }).Gravar(_dados);
        return caminho;
    }

    /// <summary>O caminho escolhido, ou <c>null</c> quando se cancela o diálogo.</summary>
    public async Task<string> EscolherAsync()
    {
        var escolhidos = await _janela.Janela!.ShowOpenFileAsync(
            "Escolher cópia de segurança", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), false, Filtros);
        return escolhidos?.FirstOrDefault(c => !string.IsNullOrEmpty(c))!;
    }

    public Task<ConteudoDaCopia> VerAsync(string caminho) =>
        Task.Run(() => new ConteudoDaCopia(caminho, Condominios(caminho)));

    /// <summary>
    /// Deixa a cópia onde o próximo arranque a encontra e fecha a janela; a aplicação volta a
    /// abrir quando esta tiver saído de todo (e largado a InstanciaUnica).
    /// </summary>
    public async Task ReporAsync(string caminho)
    {
        await Task.Run(() =>
        {
            Condominios(caminho);
            Legivel(() => File.Copy(caminho, _dados.CopiaARepor, overwrite: true));
        });

        // Sem janela (os testes chamam-no sem ela) não há o que fechar nem reabrir.
        if (_janela.Janela is { } janela)
        {
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Reabrir();
            janela.Close();
        }
    }

    /// <summary>Arranca de novo este programa, com os mesmos argumentos.</summary>
    private static void Reabrir()
    {
        var argumentos = Environment.GetCommandLineArgs();
        var arranque = new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false };
        // Por "dotnet NordaFen.Desktop.dll" o primeiro argumento é a dll.
        if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
        {
            arranque.ArgumentList.Add(argumentos[0]);
        }
        foreach (var argumento in argumentos.Skip(1))
        {
            arranque.ArgumentList.Add(argumento);
        }
        Process.Start(arranque);
    }

    /// <summary>
    /// Os condomínios de uma cópia, aberta só para ler; falha (InvalidOperationException, a
    /// que a página mostra) quando o ficheiro não é uma base de dados deste programa.
    /// </summary>
    private static IReadOnlyList<string> Condominios(string caminho)
    {
        if (!File.Exists(caminho))
        {
            throw new InvalidOperationException($"O ficheiro {caminho} não existe.");
        }
        try
        {
            using var ligacao = CopiasNoArranque.Abrir(caminho, SqliteOpenMode.ReadOnly);
            ligacao.Open();
            using var comando = ligacao.CreateCommand();
            comando.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = '__EFMigrationsHistory'";
            if ((long)comando.ExecuteScalar()! == 0)
            {
                throw new InvalidOperationException($"{Path.GetFileName(caminho)} não é uma cópia de segurança deste programa.");
            }
            comando.CommandText = "SELECT nome FROM condominios ORDER BY nome";
            using var leitor = comando.ExecuteReader();
            var nomes = new List<string>();
            while (leitor.Read())
            {
                nomes.Add(leitor.GetString(0));
            }
            return nomes;
        }
        catch (SqliteException erro)
        {
            throw new InvalidOperationException(
                $"{Path.GetFileName(caminho)} não é uma cópia de segurança deste programa ({erro.Message}).", erro);
        }
    }

    /// <summary>Falhas de disco e do SQLite chegam à página com uma mensagem que se lê.</summary>
    private static void Legivel(Action accao)
    {
        try
        {
            accao();
        }
        catch (Exception erro) when (erro is IOException or UnauthorizedAccessException or SqliteException)
        {
            throw new InvalidOperationException($"Não foi possível copiar: {erro.Message}", erro);
        }
    }
}
