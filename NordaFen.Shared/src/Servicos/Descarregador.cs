/*
 * Saves a byte array as a file on the user's computer through a browser JavaScript module, which
 * is imported on the first save and reused afterwards. Disposal releases the module only if it was
 * loaded.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// Guarda um ficheiro no computador de quem está na aplicação, por meio do navegador.
/// </summary>
public sealed class Descarregador : IDescarregador, IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private IJSObjectReference? _modulo;

    public Descarregador(IJSRuntime js)
    {
        _js = js;
    }

    public async Task GuardarAsync(string nome, string tipo, byte[] conteudo)
    {
        _modulo ??= await _js.InvokeAsync<IJSObjectReference>(
            "import", "./_content/NordaFen.Shared/js/descarregar.js");

        // The bytes travel to JavaScript as a Base64 string.
        await _modulo.InvokeVoidAsync(
            "guardarFicheiro", nome, tipo, Convert.ToBase64String(conteudo));
    }

    public async ValueTask DisposeAsync()
    {
        if (_modulo is null)
        {
            return;
        }

        // A JSDisconnectedException, raised when the browser connection is already gone, is
        // ignored so that disposal still completes.
        try
        {
            await _modulo.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
