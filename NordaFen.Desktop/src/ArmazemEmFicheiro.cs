using System.Security.Cryptography;
using System.Text.Json;
using NordaFen.Shared.Servicos;

namespace NordaFen.Desktop;

/// <summary>
/// A sessão guardada num ficheiro protegido da pasta de dados, para que a aplicação não peça a
/// palavra-passe a cada arranque.
/// </summary>
public sealed class ArmazemEmFicheiro : IArmazemDeSessao
{
    private readonly PastaDeDados _dados;
    private readonly Protecao _protecao;

    public ArmazemEmFicheiro(PastaDeDados dados, Protecao protecao)
    {
        _dados = dados;
        _protecao = protecao;
    }

    /// <summary>Um ficheiro que falte ou não se consiga ler vale por nenhuma sessão.</summary>
    public async Task<SessaoGuardada?> LerAsync()
    {
        try
        {
            var protegido = await File.ReadAllTextAsync(_dados.Sessao);
            return JsonSerializer.Deserialize<SessaoGuardada>(_protecao.Desproteger(protegido));
        }
        catch (Exception erro) when (erro is IOException or CryptographicException or JsonException)
        {
            return null;
        }
    }

    /// <summary>Escreve ao lado e troca de uma vez: nunca fica meio ficheiro.</summary>
    public async Task GuardarAsync(SessaoGuardada sessao)
    {
        var temporario = $"{_dados.Sessao}.{Guid.NewGuid():N}.novo";
        await File.WriteAllTextAsync(temporario, _protecao.Proteger(JsonSerializer.Serialize(sessao)));
        File.Move(temporario, _dados.Sessao, overwrite: true);
    }

    public Task LimparAsync()
    {
        File.Delete(_dados.Sessao);
        return Task.CompletedTask;
    }
}
