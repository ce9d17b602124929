using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Contracts.Seguros;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

// O administrador lança o prémio total. O ecrã mostra primeiro a repartição pelas fracções, e só o
// botão de a confirmar é que lança o seguro. Em dois passos de propósito.
public partial class SeguroColectivo : ComponentBase
{
    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;
    [Inject] private ClienteDaApi Api { get; set; } = null!;

    // O que está lançado. null só enquanto carrega: um condomínio sem seguros mostra "nenhum", não
    // fica eternamente "a carregar".
    private IReadOnlyList<SeguroEmitido>? _seguros;

    /// <summary>
    /// O formulário do lançamento. É uma classe própria e não o pedido da API porque o vencimento
    /// pode estar em branco a meio da escrita, e o pedido quer a data certa.
    /// </summary>
    private sealed class Formulario
    {
        public decimal ValorTotal { get; set; }

        public int Ano { get; set; } = DateTime.Today.Year;

        public DateOnly? Vencimento { get; set; } = DateOnly.FromDateTime(DateTime.Today).AddDays(30);
    }

    private readonly Formulario _pedido = new();

    private PrevisaoDoSeguro? _previsao;
    private SeguroEmitido? _emitido;

    // O seguro cuja anulação espera pelo segundo clique.
    private Guid? _aConfirmarAnulacao;

    private bool _ocupado;
    private string? _erro;

    protected override async Task OnInitializedAsync()
    {
        // Nothing loads unless a condominium is chosen and the user administers it, matching what
        // the markup shows; the list then stays "loading".
        if (!Sessao.CondominioEscolhido || !Sessao.EAdministrador) return;
        await CarregarAsync();
    }

    private async Task CarregarAsync()
    {
        try
        {
            _seguros = await Api.ListarSegurosAsync();
        }
        catch (ErroDaApi erro)
        {
            // A failed load leaves _seguros null, so the list keeps showing "loading" beside the
            // error.
            _erro = erro.Message;
        }
    }

    // A repartição mostrada deixa de valer quando muda o prémio.
    private void EsquecerPrevisao() => _previsao = null;

    /// <summary>
    /// Clears the last success message so it is not shown alongside a new, unissued split.
    /// </summary>
    private Task PreverAsync() => Executar(async () =>
    {
        _emitido = null;
        _previsao = await Api.PreverSeguroAsync(_pedido.ValorTotal);
    }, recarregar: false);

    private Task EmitirAsync() => Executar(async () =>
    {
        // A blank due date stops the issue here and surfaces as an ordinary error message, without
        // calling the API.
        var vencimento = _pedido.Vencimento ?? throw new ErroDaApi("Indique o vencimento.");
        _emitido = await Api.EmitirSeguroAsync(new PedidoDeSeguro(_pedido.Ano, _pedido.ValorTotal, vencimento));
        // Issuing consumes the preview; the split must be previewed again before another issue.
        _previsao = null;
    }, recarregar: true);

    private Task AnularAsync(SeguroEmitido seguro) => Executar(async () =>
    {
        // Cleared before the call, so a failure drops the pending confirmation as well.
        _aConfirmarAnulacao = null;
        await Api.AnularSeguroAsync(seguro.Id);
    }, recarregar: true);

    /// <summary>
    /// Only ErroDaApi is caught; other exceptions escape, though _ocupado is still reset.
    /// </summary>
    private async Task Executar(Func<Task> accao, bool recarregar)
    {
        _erro = null;
        _ocupado = true;
        try
        {
            await accao();
            // Reload runs only after the action succeeds.
            if (recarregar) await CarregarAsync();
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

    private static string Euros(decimal valor) => valor.ToString("N2") + " €";
}
