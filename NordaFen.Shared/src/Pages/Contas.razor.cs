namespace NordaFen.Shared.Pages;

using Microsoft.AspNetCore.Components;
using NordaFen.Contracts.Contas;
using NordaFen.Shared.Servicos;

/// <summary>
/// Saldos das contas do condomínio (depósitos à ordem, fundo comum de reserva
/// e caixa), o fundo de reserva que ainda está na DO, as transferências entre
/// contas e o extracto de cada conta. Transferir, anular e ver o extracto é só
/// para o administrador.
/// </summary>
[Route("/contas")]
public partial class Contas : ComponentBase
{
    [Inject] private EstadoDeSessao Sessao { get; set; } = default!;
    [Inject] private ClienteDaApi Api { get; set; } = default!;

    // As três contas, pela designação com que a API as conhece e o nome
    // mostrado na escolha.
    private static readonly (string Valor, string Designacao)[] AsContas =
    [
        ("DepositosAOrdem", "Depósitos à ordem"),
        ("FundoComumDeReserva", "Fundo comum de reserva"),
        ("Caixa", "Caixa"),
    ];

    private ResumoDasContas? _resumo;
    private ExtratoDaConta? _extracto;

    private string _conta = "DepositosAOrdem";
    private int _ano = DateTime.Today.Year;
    // 0 = o ano todo; 1–12 = um mês.
    private int _mes;

    private Transferencia _transferencia = new();

    // O movimento em vias de ser anulado: confirma-se antes de o desfazer.
    private Guid? _aAnular;

    // A edição do fundo de reserva que estava na DO no arranque.
    private bool _aEditarNaDo;
    private decimal _naDo;

    private bool _ocupado;
    private string? _erro;

    protected override async Task OnInitializedAsync()
    {
        // Without a chosen condominium nothing is loaded, and _resumo stays null.
        if (!Sessao.CondominioEscolhido)
        {
            return;
        }

        await Executar(async () =>
        {
            _resumo = await Api.ResumoDasContasAsync();

            // O extracto é só para o administrador; os outros veem os saldos.
            if (Sessao.EAdministrador)
            {
                await CarregarExtractoAsync();
            }
        });
    }

    private Task VerExtractoAsync(string conta)
    {
        _conta = conta;
        return Executar(CarregarExtractoAsync);
    }

    private async Task CarregarExtractoAsync()
    {
        // Um ano inteiro ou um mês.
        var de = _mes == 0
            ? new DateOnly(_ano, 1, 1)
            : new DateOnly(_ano, _mes, 1);

        // Last day of the chosen month: for February 2024, 1 March minus one day gives 29/02/2024,
        // so leap years need no special case.
        var ate = _mes == 0
            ? new DateOnly(_ano, 12, 31)
            : de.AddMonths(1).AddDays(-1);

        // This catches its own API error because the year and month selectors call it straight
        // from bind:after, outside Executar.
        try
        {
            _extracto = await Api.ExtratoDaContaAsync(_conta, de, ate);
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
    }

    // Prepara a transferência do fundo de reserva que ainda está na DO para o
    // FCR; o administrador só a confirma (ou corrige) no formulário.
    private void PrepararTransferenciaDoFcr()
    {
        // _resumo is not null here because the button is only rendered once the summary has
        // loaded. The amount is only a suggestion and can be changed in the form.
        _transferencia = new Transferencia
        {
            De = "DepositosAOrdem",
            Para = "FundoComumDeReserva",
            Valor = _resumo!.FundoDeReserva.PorTransferir,
            Descricao = "Fundo de reserva",
        };
    }

    private Task TransferirAsync() => Executar(async () =>
    {
        // A data pode ter ficado em branco no formulário.
        var data = _transferencia.Data
            ?? throw new ErroDaApi("Indique a data da transferência.");

        // The API answers with the updated summary, so the balances are replaced without a second
        // request.
        _resumo = await Api.TransferirEntreContasAsync(
            new PedidoDeTransferencia(
                Data: data,
                De: _transferencia.De,
                Para: _transferencia.Para,
                Valor: _transferencia.Valor,
                Descricao: _transferencia.Descricao));

        // The form is reset only after a successful transfer. On an error, the throw skips this
        // and the typed values stay.
        _transferencia = new Transferencia();
        await CarregarExtractoAsync();
    });

    private Task AnularAsync(Guid transferenciaId) => Executar(async () =>
    {
        _resumo = await Api.AnularTransferenciaAsync(transferenciaId);
        // The pending confirmation is cleared only after the API accepts the cancellation.
        _aAnular = null;
        await CarregarExtractoAsync();
    });

    private void EditarNaDo()
    {
        _naDo = _resumo!.FundoDeReserva.NaDoNoArranque;
        _aEditarNaDo = true;
    }

    private Task GravarNaDoAsync() => Executar(async () =>
    {
        _resumo = await Api.DefinirFundoDeReservaNaDoAsync(_naDo);
        _aEditarNaDo = false;
    });

    private async Task Executar(Func<Task> accao)
    {
        // Any earlier error is cleared before each action. _ocupado disables the buttons while it
        // runs, so a double click does not send twice.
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

    private static string NomeDoMes(int mes)
    {
        var nome = System.Globalization.CultureInfo.GetCultureInfo("pt-PT")
            .DateTimeFormat.GetMonthName(mes);

        // The pt-PT month name comes in lowercase, so "janeiro" becomes "Janeiro".
        return char.ToUpper(nome[0]) + nome[1..];
    }

    /// <summary>
    /// N2 follows the current culture for the separators; 1234.5 gives two decimal places.
    /// </summary>
    private static string Euros(decimal valor) => $"{valor:N2} €";

    // O formulário da transferência entre contas.
    private sealed class Transferencia
    {
        public decimal Valor { get; set; }

        public string? Descricao { get; set; }

        /// <summary>
        /// This defaults to today, but the date field can be cleared to null, which TransferirAsync
        /// rejects.
        /// </summary>
        public DateOnly? Data { get; set; } = DateOnly.FromDateTime(DateTime.Today);

        public string De { get; set; } = "DepositosAOrdem";

        public string Para { get; set; } = "FundoComumDeReserva";
    }
}
