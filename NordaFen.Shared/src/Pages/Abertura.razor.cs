using Microsoft.AspNetCore.Components;
using NordaFen.Contracts.Abertura;
using NordaFen.Contracts.Condominios;
using NordaFen.Contracts.Fracoes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>
/// A abertura das contas do condomínio: o que a associação tinha e o que cada fracção devia no
/// dia em que a gestão começou a ser feita na aplicação.
/// </summary>
[Route("/abertura")]
public partial class Abertura
{
    [Inject] private EstadoDeSessao Sessao { get; set; } = default!;
    [Inject] private ClienteDaApi Api { get; set; } = default!;

    private AberturaDoCondominio? _abertura;
    private IReadOnlyList<FracaoResumo> _fracoes = [];
    private MesesEmDivida _meses = new();
    private OutraDivida _outra = new();
    private MesesPagos _pagos = new();
    private Guid? _aConfirmarRemocaoDePagos;

    /// <summary>A dívida que está a ser corrigida em valor, e o valor que se está a escrever.</summary>
    private Guid? _aCorrigir;
    private decimal? _valorCorrigido;

    /// <summary>A dívida cuja remoção está à espera de confirmação.</summary>
    private Guid? _aConfirmarRemocao;
    private bool _ocupado;
    private string? _erro;
    private bool _semValoresParaOMes;

    protected override async Task OnInitializedAsync()
    {
        // Without a chosen condominium or administrator rights nothing is loaded; the page shows
        // its own message instead.
        if (!Sessao.CondominioEscolhido || !Sessao.EAdministrador) return;
        await CarregarAsync();
        // NovosMeses and NovosPagos must run after the load, because they read the start date and
        // the fee periods from _abertura. Called before it, both would propose no month.
        _meses = NovosMeses();
        _pagos = NovosPagos();
    }

    private async Task CarregarAsync()
    {
        try
        {
            _abertura = await Api.AberturaAsync();
            var fracoes = await Api.ListarFracoesAsync();
            _fracoes = fracoes.Fracoes;
        }
        catch (ErroDaApi erro)
        {
            // A failed load leaves _abertura null, and the page then shows only this error.
            _erro = erro.Message;
        }
    }

    /// <summary>
    /// Propõe como primeiro e último mês o mês anterior ao do arranque, com os valores
    /// em vigor nesse mês, e mantém a fracção escolhida.
    /// </summary>
    private MesesEmDivida NovosMeses()
    {
        // The proposed month is the first day of the month before the start. A start on the 15th
        // of March gives 1 February.
        var inicio = _abertura?.DataDeArranque is { } d
            ? new DateOnly(d.Year, d.Month, 1).AddMonths(-1)
            : (DateOnly?)null;
        var meses = new MesesEmDivida { FracaoId = _meses.FracaoId, De = inicio, Ate = inicio };
        Sugerir(meses);
        return meses;
    }

    /// <summary>
    /// Põe a quota e o fundo de reserva do mês em vigor no primeiro mês, e avisa se não há
    /// nenhum valor registado para esse mês — nesse caso o utilizador escreve-os aqui ou
    /// registra-os em "Anos anteriores" nos dados do condomínio.
    /// </summary>
    private void Sugerir(MesesEmDivida meses)
    {
        // This takes the latest period whose Desde is on or before the chosen month. If no period
        // qualifies, the fees become zero and the warning is raised.
        var vigencia = meses.De is { } de
            ? _abertura?.Vigencias.Where(v => v.Desde <= de).MaxBy(v => v.Desde)
            : null;
        meses.Quota = vigencia?.Quota ?? 0m;
        meses.FundoDeReserva = vigencia?.FundoDeReserva ?? 0m;
        // The warning appears only when a month is chosen and no period covers it. An empty month
        // clears the warning.
        _semValoresParaOMes = meses.De is not null && vigencia is null;
    }

    private void AoMudarOPrimeiroMes() => Sugerir(_meses);

    private Task AcrescentarMesesAsync() => Executar(async () =>
    {
        // Throwing ErroDaApi here stops the request before the API is called. Executar then shows
        // the message the same way it shows server errors.
        var fracao = _meses.FracaoId ?? throw new ErroDaApi("Escolha a fracção.");
        var (deAno, deMes) = Mes(_meses.De, "o primeiro mês");
        var (ateAno, ateMes) = Mes(_meses.Ate, "o último mês");
        await Api.AcrescentarMesesEmDividaAsync(new PedidoDeMesesEmDivida(
            fracao, deAno, deMes, ateAno, ateMes, _meses.Quota, _meses.FundoDeReserva));
    }, () => _meses = NovosMeses());

    private Task AcrescentarMesesPagosAsync() => Executar(async () =>
    {
        var fracao = _pagos.FracaoId ?? throw new ErroDaApi("Escolha a fracção.");
        var (deAno, deMes) = Mes(_pagos.De, "o primeiro mês");
        var (ateAno, ateMes) = Mes(_pagos.Ate, "o último mês");
        await Api.AcrescentarMesesPagosAsync(new PedidoDeMesesPagos(fracao, deAno, deMes, ateAno, ateMes));
    }, () => _pagos = NovosPagos());

    private Task RemoverMesesPagosAsync(MesesPagosAntesDoArranque pagos) => Executar(
        () => Api.RemoverMesesPagosAsync(pagos.Id),
        () => _aConfirmarRemocaoDePagos = null);

    /// <summary>
    /// Põe os meses pagos antes do arranque a começar no mês em que a gestão começa: são esses
    /// os que a aplicação pode marcar como pagos.
    /// </summary>
    private MesesPagos NovosPagos()
    {
        // Advance payments start at the start month itself, not the month before, since only
        // months from the start on can be marked as paid.
        var inicio = _abertura?.DataDeArranque is { } d
            ? new DateOnly(d.Year, d.Month, 1)
            : (DateOnly?)null;
        return new MesesPagos { De = inicio, Ate = inicio };
    }

    private Task AcrescentarOutraAsync() => Executar(async () =>
    {
        var fracao = _outra.FracaoId ?? throw new ErroDaApi("Escolha a fracção.");
        await Api.AcrescentarOutraDividaAsync(
            new PedidoDeOutraDivida(fracao, _outra.Tipo, _outra.Descricao, _outra.Valor));
    }, () => _outra = new OutraDivida { Tipo = _outra.Tipo });

    private void ComecarACorrigir(DividaDeAbertura divida)
    {
        // Any pending removal confirmation is cleared, so a row shows either the correction or the
        // removal prompt, never both.
        _erro = null;
        _aConfirmarRemocao = null;
        _aCorrigir = divida.Id;
        _valorCorrigido = divida.Valor;
    }

    private Task CorrigirAsync(DividaDeAbertura divida) => Executar(async () =>
    {
        var valor = _valorCorrigido ?? throw new ErroDaApi("Indique o valor.");
        await Api.CorrigirValorDeDividaAsync(divida.Id, valor);
    }, () => _aCorrigir = null);

    private Task RemoverAsync(DividaDeAbertura divida) => Executar(
        () => Api.RemoverDividaDeAberturaAsync(divida.Id),
        () => _aConfirmarRemocao = null);

    private static (int Ano, int Mes) Mes(DateOnly? valor, string qual)
    {
        // A missing month throws ErroDaApi, which Executar turns into the on-page error message.
        var mes = valor ?? throw new ErroDaApi($"Indique {qual}.");
        return (mes.Year, mes.Month);
    }

    private async Task Executar(Func<Task> accao, Action depois)
    {
        _erro = null;
        _ocupado = true;
        try
        {
            await accao();
            // depois runs only after the call succeeds, so a failed request keeps what the user
            // typed. The reload comes after it so the lists show the change.
            depois();
            await CarregarAsync();
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
        finally
        {
            // The busy flag is cleared even when the call fails, so the buttons are enabled again.
            // Exceptions other than ErroDaApi still propagate.
            _ocupado = false;
        }
    }

    private static string Euros(decimal valor) => $"{valor:N2} €";

    private sealed class MesesEmDivida
    {
        public Guid? FracaoId { get; set; }
        public DateOnly? De { get; set; }
        public DateOnly? Ate { get; set; }
        public decimal Quota { get; set; }
        public decimal FundoDeReserva { get; set; }
    }

    private sealed class OutraDivida
    {
        public Guid? FracaoId { get; set; }
        public decimal Valor { get; set; }
        public string Tipo { get; set; } = "Seguro";
        public string Descricao { get; set; } = string.Empty;
    }

    private sealed class MesesPagos
    {
        public Guid? FracaoId { get; set; }
        public DateOnly? De { get; set; }
        public DateOnly? Ate { get; set; }
    }
}
