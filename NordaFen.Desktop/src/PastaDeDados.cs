using System.Security.Cryptography;

namespace NordaFen.Desktop;

/// <summary>
/// A pasta onde a aplicação de secretaria guarda tudo o que é deste computador: a base de
/// dados, a sessão, a conta de email, as chaves e as cópias automáticas. Fica nos dados locais
/// do utilizador; a variável <see cref="Variavel"/> aponta-a para outro sítio (ensaios, testes).
/// </summary>
public sealed class PastaDeDados
{
    public const string Variavel = "NORDAFEN_DADOS";

    private PastaDeDados(string caminho) => Caminho = caminho;

    public string Caminho { get; }

    /// <summary>O ficheiro SQLite da API.</summary>
    public string BaseDeDados => Path.Combine(Caminho, "nordafen.db");

    /// <summary>A cópia que a reposição deixou para o próximo arranque (CopiasNoArranque).</summary>
    public string CopiaARepor => Path.Combine(Caminho, "a-repor.db");

    /// <summary>As cópias automáticas.</summary>
    public string Copias => Path.Combine(Caminho, "copias");

    /// <summary>Data da última cópia à mão e versão do último arranque.</summary>
    public string RegistoDasCopias => Path.Combine(Caminho, "copias.json");

    public string Sessao => Path.Combine(Caminho, "sessao.dat");

    public string Email => Path.Combine(Caminho, "email.json");

    /// <summary>As chaves da protecção dos segredos (Protecao).</summary>
    public string Chaves => Path.Combine(Caminho, "chaves");

    /// <summary>O ficheiro que InstanciaUnica prende.</summary>
    internal static string Bloqueio => Path.Combine(Local(), "instancia.lock");

    public static PastaDeDados Garantir()
    {
        var pasta = new PastaDeDados(Local());
        Directory.CreateDirectory(pasta.Caminho);
        Directory.CreateDirectory(pasta.Copias);
        return pasta;
    }

    private static string Local() =>
        Environment.GetEnvironmentVariable(Variavel) is { Length: > 0 } outra
            ? outra
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NordaFen");

    /// <summary>
    /// A chave com que a API assina os tokens: feita ao acaso na primeira vez e guardada aqui,
    /// para que a sessão guardada continue válida de um arranque para o outro.
    /// </summary>
    public string ChaveDosTokens()
    {
        var ficheiro = Path.Combine(Caminho, "chave-dos-tokens");
        if (!File.Exists(ficheiro))
        {
            File.WriteAllText(ficheiro, Convert.ToBase64String(RandomNumberGenerator.GetBytes(64)));
        }
        return File.ReadAllText(ficheiro).Trim();
    }
}
