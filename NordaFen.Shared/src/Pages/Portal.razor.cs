/*
 * Loads the user's portal on start, but only once a condominium has been chosen. After that, the
 * page can open one unit's statement or download a receipt PDF. Every API action runs through
 * Executar, which clears the last error, sets the busy flag while it runs and turns an ErroDaApi
 * into the message shown.
 */
using Microsoft.AspNetCore.Components;
using NordaFen.Contracts.Contas;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Portal;
using NordaFen.Contracts.Recibos;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

public partial class Portal
{
    [Inject] private IDescarregador Descarregador { get; set; } = null!;
    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;
    [Inject] private ClienteDaApi Api { get; set; } = null!;

    private OMeuPortal? _portal;
    private ExtratoDaFracao? _extracto;
    private bool _ocupado;
    private string? _erro;

    protected override async Task OnInitializedAsync()
    {
        // Without a chosen condominium nothing is requested, so _portal stays null.
        if (!Sessao.CondominioEscolhido) return;

        await Executar(async () => _portal = await Api.OMeuPortalAsync());
    }

    // Cada fracção tem o seu extracto: não se mistura o saldo de quem vive do lado
    // esquerdo com o de quem vive do direito.
    private Task VerExtractoAsync(Guid fracaoId) => Executar(async () =>
        _extracto = await Api.ExtratoDaMinhaFracaoAsync(fracaoId));

    private Task DescarregarAsync(ReciboEmitido recibo) => Executar(async () =>
    {
        var pdf = await Api.PdfDoMeuReciboAsync(recibo.Id);
        await Descarregador.GuardarAsync(recibo.NomeDoFicheiro, "application/pdf", pdf);
    });

    /// <summary>
    /// Only ErroDaApi is caught. Any other exception reaches the caller, but finally still clears
    /// _ocupado.
    /// </summary>
    private async Task Executar(Func<Task> accao)
    {
        _erro = null;
        _ocupado = true;
        try
        {
            await accao();
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// N2 follows the current culture, so 1234.5 becomes "1,234.50 €" where comma groups and dot
    /// separates decimals.
    /// </summary>
    private static string Euros(decimal valor) => valor.ToString("N2") + " €";
}
