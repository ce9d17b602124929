using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using NordaFen.Shared.Servicos;

namespace NordaFen.Web;

/// <summary>
/// A sessão guardada no armazenamento local do navegador, cifrada com a protecção de dados do
/// servidor, para que o f5 não a perca.
/// </summary>
public sealed class ArmazemNoNavegador(ProtectedLocalStorage armazenamento) : IArmazemDeSessao
{
    private const string Chave = "nordafen.sessao";

    public async Task<SessaoGuardada?> LerAsync() => (await armazenamento.GetAsync<SessaoGuardada>(Chave)).Value;

    public Task GuardarAsync(SessaoGuardada sessao) => armazenamento.SetAsync(Chave, sessao).AsTask();

    public Task LimparAsync() => armazenamento.DeleteAsync(Chave).AsTask();
}
