using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using NordaFen.Contracts.Condominios;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>
/// A emissão de quotas: gera, para o mês e o vencimento escolhidos, a quota e o fundo
/// de reserva de cada fracção. Mostra o que foi emitido — com o aviso de cada fracção
/// — e lista as emissões feitas, para se repetirem os PDFs dos avisos. Reservada a
/// quem administra o condomínio.
/// </summary>
[Route("/emissao-de-quotas")]
public class EmissaoDeQuotas : ComponentBase
{
    /// <summary>
    /// The EditForm model. The inputs write straight into it, and EmitirAsync reads it once to
    /// build the request. Its properties hold their defaults (0 and DateTime.MinValue) until the
    /// user edits them.
    /// </summary>
    private readonly Formulario _pedido = new();

    /// <summary>
    /// Emissions already made. Null means no list has loaded yet and makes RenderizarEmissoes show
    /// the loading text, while an empty list shows the "none yet" message. It is replaced after
    /// every successful emission so the new one appears.
    /// </summary>
    private IReadOnlyList<EmissaoRegistada>? _emissoes;
    /// <summary>
    /// Result of the last successful EmitirAsync, shown as the success alert and the per-fraction
    /// table. DescarregarAvisoAsync reads its EmissaoId and Periodo. It is cleared at the start of
    /// each new emission.
    /// </summary>
    private RespostaDaEmissao? _emitida;
    /// <summary>
    /// Message of the last ErroDaApi from any call. Each action clears it before running, so only
    /// the newest failure is shown.
    /// </summary>
    private string? _erro;
    /// <summary>
    /// True while EmitirAsync awaits the API; it disables the submit button and changes its label.
    /// </summary>
    private bool _ocupado;

    /// <summary>
    /// Id of the item whose PDF is being generated: a fraction id from the emitted table or an
    /// emission id from the list. It holds one value at a time, disables the matching row's button
    /// and makes it read "A gerar…". Each download's finally block sets it back to null.
    /// </summary>
    private Guid? _aDescarregar;

    /// <summary>
    /// Loaded in OnInitializedAsync only for administrators; its Regime and ValoresDeQuota choose
    /// the explanatory text.
    /// </summary>
    private CondominioDetalhado? _condominio;

    /// <summary>
    /// Injected services, set by the framework before OnInitializedAsync runs; the null! only
    /// silences the nullable warning.
    /// </summary>
    [Inject] private IDescarregador Descarregador { get; set; } = null!;
    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;
    [Inject] private ClienteDaApi Api { get; set; } = null!;

    /// <summary>
    /// Builds the page by hand. The access gates are checked in order: with no chosen condominium
    /// the page shows a sign-in link, a non-administrator gets a notice, and only an administrator
    /// sees the explanation, form, error alert and emission result. The integer in each builder
    /// call is a sequence number that Blazor's diff matches between renders, so each must stay a
    /// fixed literal for its position in the code.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle's content is a RenderFragment, hence the cast of the lambda.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo =>
            titulo.AddMarkupContent(2, "Emissão de quotas")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Emissão de quotas</h1>");

        if (!Sessao.CondominioEscolhido)
        {
            builder.AddMarkupContent(5, "<p>Precisa de escolher um condomínio. <a href=\"/entrar\">Entrar</a></p>");
        }
        else if (!Sessao.EAdministrador)
        {
            builder.AddMarkupContent(6, "<div class=\"alert alert-secondary\" role=\"alert\">\n        Só quem administra o condomínio pode emitir quotas.\n    </div>");
        }
        else
        {
            RenderizarExplicacao(builder);
            RenderizarFormulario(builder);

            // The error alert sits between the form and the result, so a failure while reloading
            // after a successful emission shows both the error and the result.
            if (_erro is not null)
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "alert alert-danger");
                builder.AddAttribute(69, "role", "alert");
                builder.AddContent(70, _erro);
                builder.CloseElement();
            }

            if (_emitida is not null)
            {
                RenderizarEmitida(builder, _emitida);
            }
        }

        // Checked apart from the branch above so that non-administrators with a chosen condominium
        // still see the list of emissions and its PDF buttons.
        if (Sessao.CondominioEscolhido)
        {
            RenderizarEmissoes(builder);
        }
    }

    /// <summary>O texto que explica de onde vêm os valores, conforme o regime do condomínio.</summary>
    private void RenderizarExplicacao(RenderTreeBuilder builder)
    {
        // While _condominio is null (before loading finishes, or after the load failed) the
        // comparison is false and the budget-based text below is shown. The regime string must
        // match exactly, case included.
        if (_condominio?.Regime == "ValorFixo")
        {
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "text-muted");
            builder.AddMarkupContent(9, "\n            Cada fracção recebe a quota e o fundo de reserva em vigor no mês\n");

            // The last entry of ValoresDeQuota is taken as the value in force. No date is checked
            // here, so this relies on the list's order. An empty list skips the "(hoje, …)" hint.
            var vigente = _condominio.ValoresDeQuota.LastOrDefault();
            if (vigente is not null)
            {
                builder.OpenElement(10, "span");
                builder.AddContent(11, "(hoje, ");
                builder.OpenElement(12, "strong");
                builder.AddContent(13, Euros(vigente.Quota));
                builder.CloseElement();
                builder.AddContent(14, " + ");
                builder.OpenElement(15, "strong");
                builder.AddContent(16, Euros(vigente.FundoDeReserva));
                builder.CloseElement();
                builder.AddContent(17, ")");
                builder.CloseElement();
            }

            builder.AddMarkupContent(18, ".\n            Os valores não se digitam — vêm dos ");
            builder.AddMarkupContent(19, "<a href=\"/condominio\">dados do condomínio</a>.\n            Uma fracção que já tenha esse mês, pago adiantado num recibo ou registado na abertura, é saltada.\n        ");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(20, "<p class=\"text-muted\">\n            Rateia o orçamento aprovado do ano pelo mês e pelas fracções, à permilagem.\n            O valor não se digita — vem do <a href=\"/orcamentos\">orçamento</a>. O fundo comum\n            de reserva sai da percentagem já definida no condomínio e é emitido à parte.\n        </p>");
        }
    }

    private void RenderizarFormulario(RenderTreeBuilder builder)
    {
        // Submitting reaches EmitirAsync only through OnValidSubmit, that is after the EditContext
        // reports no validation messages.
        builder.OpenComponent<EditForm>(21);
        builder.AddComponentParameter(22, "Model", _pedido);
        builder.AddComponentParameter(23, "OnValidSubmit",
            EventCallback.Factory.Create<EditContext>(this, EmitirAsync));
        builder.AddComponentParameter(24, "class", "row g-3 col-lg-9 mb-4");
        // The child content receives the form's EditContext but does not use it, because each
        // input picks up the context that EditForm cascades.
        builder.AddAttribute(25, "ChildContent", (RenderFragment<EditContext>)(contexto => formulario =>
        {
            formulario.OpenElement(26, "div");
            formulario.AddAttribute(27, "class", "col-6 col-md-3");
            formulario.AddMarkupContent(28, "<label class=\"form-label\" for=\"ano\">Ano</label>\n            ");
            formulario.OpenComponent<InputNumber<int>>(29);
            formulario.AddComponentParameter(30, "id", "ano");
            formulario.AddComponentParameter(31, "class", "form-control");
            // Value, ValueChanged and ValueExpression together make the two-way binding.
            // ValueChanged writes the new number into _pedido, and ValueExpression lets the input
            // find its field in the EditContext; InputBase components require it.
            formulario.AddComponentParameter(32, "Value", _pedido.Ano);
            formulario.AddComponentParameter(33, "ValueChanged",
                EventCallback.Factory.Create<int>(this, valor => { _pedido.Ano = valor; }));
            formulario.AddComponentParameter(34, "ValueExpression", (Expression<Func<int>>)(() => _pedido.Ano));
            formulario.CloseComponent();
            formulario.CloseElement();
            formulario.AddMarkupContent(35, "\n        ");

            formulario.OpenElement(36, "div");
            formulario.AddAttribute(37, "class", "col-6 col-md-3");
            formulario.AddMarkupContent(38, "<label class=\"form-label\" for=\"mes\">Mês</label>\n            ");
            formulario.OpenComponent<InputSelect<int>>(39);
            formulario.AddComponentParameter(40, "id", "mes");
            formulario.AddComponentParameter(41, "class", "form-select");
            formulario.AddComponentParameter(42, "Value", _pedido.Mes);
            formulario.AddComponentParameter(43, "ValueChanged",
                EventCallback.Factory.Create<int>(this, valor => { _pedido.Mes = valor; }));
            formulario.AddComponentParameter(44, "ValueExpression", (Expression<Func<int>>)(() => _pedido.Mes));
            formulario.AddComponentParameter(45, "ChildContent", (RenderFragment)(opcoes =>
            {
                // Each option carries the month as an integer value from 1 to 12 and displays it
                // zero-padded, e.g. 3 shows as "03". InputSelect<int> parses the selected value
                // back to int.
                for (var mes = 1; mes <= 12; mes++)
                {
                    opcoes.OpenElement(46, "option");
                    opcoes.AddAttribute(47, "value", mes);
                    opcoes.AddContent(48, mes.ToString("00"));
                    opcoes.CloseElement();
                }
            }));
            formulario.CloseComponent();
            formulario.CloseElement();
            formulario.AddMarkupContent(49, "\n        ");

            formulario.OpenElement(50, "div");
            formulario.AddAttribute(51, "class", "col-6 col-md-3");
            formulario.AddMarkupContent(52, "<label class=\"form-label\" for=\"vencimento\">Vencimento</label>\n            ");
            formulario.OpenComponent<InputDate<DateTime>>(53);
            formulario.AddComponentParameter(54, "id", "vencimento");
            formulario.AddComponentParameter(55, "class", "form-control");
            formulario.AddComponentParameter(56, "Value", _pedido.Vencimento);
            formulario.AddComponentParameter(57, "ValueChanged",
                EventCallback.Factory.Create<DateTime>(this, valor => { _pedido.Vencimento = valor; }));
            formulario.AddComponentParameter(58, "ValueExpression", (Expression<Func<DateTime>>)(() => _pedido.Vencimento));
            formulario.CloseComponent();
            formulario.CloseElement();
            formulario.AddMarkupContent(59, "\n        ");

            formulario.OpenElement(60, "div");
            formulario.AddAttribute(61, "class", "col-12");
            formulario.OpenElement(62, "button");
            formulario.AddAttribute(63, "class", "btn btn-primary");
            formulario.AddAttribute(64, "type", "submit");
            // A false bool makes Blazor omit the disabled attribute, so the button is enabled
            // whenever _ocupado is false.
            formulario.AddAttribute(65, "disabled", _ocupado);
            formulario.AddContent(66, _ocupado ? "A emitir…" : "Emitir");
            formulario.CloseElement();
            formulario.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderizarEmitida(RenderTreeBuilder builder, RespostaDaEmissao emitida)
    {
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "alert alert-success");
        builder.AddAttribute(73, "role", "alert");
        builder.AddMarkupContent(74, "\n            Emitidas as quotas de ");
        builder.OpenElement(75, "strong");
        builder.AddContent(76, emitida.Periodo);
        builder.CloseElement();
        builder.AddMarkupContent(77, ":\n            ");
        builder.AddContent(78, emitida.NumeroDeEncargos);
        builder.AddContent(79, " encargos, ");
        builder.AddContent(80, Euros(emitida.TotalEmitido));
        builder.AddMarkupContent(81, " no total,\n            a vencer em ");
        builder.AddContent(82, emitida.DataDeVencimento.ToString("dd/MM/yyyy"));
        builder.AddMarkupContent(83, ".\n        ");
        builder.CloseElement();

        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "table-responsive mb-4");
        builder.OpenElement(86, "table");
        builder.AddAttribute(87, "class", "table table-striped align-middle");
        builder.AddMarkupContent(88, "<thead><tr><th scope=\"col\">Fracção</th>\n                        <th scope=\"col\" class=\"text-end\">Permilagem</th>\n                        <th scope=\"col\" class=\"text-end\">Quota</th>\n                        <th scope=\"col\" class=\"text-end\">Fundo de reserva</th>\n                        <th scope=\"col\" class=\"text-end\">Total</th>\n                        <th scope=\"col\"></th></tr></thead>\n                ");
        builder.OpenElement(89, "tbody");

        // One row per fraction in the response, in the order the API returned them.
        foreach (var quota in emitida.Quotas)
        {
            // Compared with the fraction id, so only this row's button is disabled while its
            // notice is generated.
            var aGerar = _aDescarregar == quota.FracaoId;

            builder.OpenElement(90, "tr");
            builder.OpenElement(91, "th");
            builder.AddAttribute(92, "scope", "row");
            builder.AddContent(93, quota.Fracao);
            builder.CloseElement();
            builder.AddMarkupContent(94, "\n                            ");
            builder.OpenElement(95, "td");
            builder.AddAttribute(96, "class", "text-end");
            // "0.####" shows up to four decimals and drops trailing zeros: 12.5 prints as "12.5"
            // and 100 as "100".
            builder.AddContent(97, quota.Permilagem.ToString("0.####"));
            builder.CloseElement();
            builder.AddMarkupContent(98, "\n                            ");
            builder.OpenElement(99, "td");
            builder.AddAttribute(100, "class", "text-end");
            builder.AddContent(101, Euros(quota.Quota));
            builder.CloseElement();
            builder.AddMarkupContent(102, "\n                            ");
            builder.OpenElement(103, "td");
            builder.AddAttribute(104, "class", "text-end");
            builder.AddContent(105, Euros(quota.FundoDeReserva));
            builder.CloseElement();
            builder.AddMarkupContent(106, "\n                            ");
            builder.OpenElement(107, "td");
            builder.AddAttribute(108, "class", "text-end fw-semibold");
            // The row total is computed here as quota plus reserve fund, e.g. 40 + 4 shows as
            // "44.00 €", with separators from the current culture.
            builder.AddContent(109, Euros(quota.Quota + quota.FundoDeReserva));
            builder.CloseElement();
            builder.AddMarkupContent(110, "\n                            ");
            builder.OpenElement(111, "td");
            builder.AddAttribute(112, "class", "text-end");
            builder.OpenElement(113, "button");
            builder.AddAttribute(114, "type", "button");
            builder.AddAttribute(115, "class", "btn btn-sm btn-outline-secondary");
            builder.AddAttribute(116, "disabled", aGerar);
            // The foreach variable is a fresh one each iteration, so every button's lambda
            // captures its own quota.
            builder.AddAttribute(117, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DescarregarAvisoAsync(quota)));
            builder.AddContent(118, aGerar ? "A gerar…" : "Aviso");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes tbody. The closes that follow end the tfoot's row, the tfoot, the table and the
        // wrapper div, mirroring the opens in reverse order.
        builder.CloseElement();
        builder.AddMarkupContent(119, "\n                ");
        builder.OpenElement(120, "tfoot");
        builder.OpenElement(121, "tr");
        builder.AddAttribute(122, "class", "fw-bold table-success");
        builder.AddMarkupContent(123, "<td colspan=\"2\">Total</td>\n                        ");
        builder.OpenElement(124, "td");
        builder.AddAttribute(125, "class", "text-end");
        // Footer totals come from the response rather than from summing the rows on the page.
        builder.AddContent(126, Euros(emitida.TotalOrdinario));
        builder.CloseElement();
        builder.AddMarkupContent(127, "\n                        ");
        builder.OpenElement(128, "td");
        builder.AddAttribute(129, "class", "text-end");
        builder.AddContent(130, Euros(emitida.TotalFundoDeReserva));
        builder.CloseElement();
        builder.AddMarkupContent(131, "\n                        ");
        builder.OpenElement(132, "td");
        builder.AddAttribute(133, "class", "text-end");
        builder.AddContent(134, Euros(emitida.TotalEmitido));
        builder.CloseElement();
        builder.AddMarkupContent(135, "\n                        <td></td>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>A lista das emissões já feitas, cada uma com os seus avisos em PDF.</summary>
    private void RenderizarEmissoes(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(136, "<h2 class=\"h5\">Emissões feitas</h2>");

        // Both early returns happen before anything is opened, so the builder stays balanced.
        if (_emissoes is null)
        {
            builder.AddMarkupContent(137, "<p><em>A carregar…</em></p>");
            return;
        }

        if (_emissoes.Count == 0)
        {
            builder.AddMarkupContent(138, "<p class=\"text-muted\">Ainda não há nenhuma.</p>");
            return;
        }

        builder.OpenElement(139, "div");
        builder.AddAttribute(140, "class", "table-responsive");
        builder.OpenElement(141, "table");
        builder.AddAttribute(142, "class", "table table-sm align-middle");
        builder.AddMarkupContent(143, "<thead><tr><th scope=\"col\">Período</th>\n                        <th scope=\"col\">Emitida</th>\n                        <th scope=\"col\">Vence</th>\n                        <th scope=\"col\" class=\"text-end\">Encargos</th>\n                        <th scope=\"col\" class=\"text-end\">Total</th>\n                        <th scope=\"col\"></th></tr></thead>\n                ");
        builder.OpenElement(144, "tbody");

        foreach (var emissao in _emissoes)
        {
            // Here the match is against the emission id rather than a fraction id.
            var aGerar = _aDescarregar == emissao.EmissaoId;

            builder.OpenElement(145, "tr");
            builder.OpenElement(146, "th");
            builder.AddAttribute(147, "scope", "row");
            builder.AddContent(148, emissao.Periodo);
            builder.CloseElement();
            builder.AddMarkupContent(149, "\n                            ");
            builder.OpenElement(150, "td");
            builder.AddContent(151, emissao.DataDeEmissao.ToString("dd/MM/yyyy"));
            builder.CloseElement();
            builder.AddMarkupContent(152, "\n                            ");
            builder.OpenElement(153, "td");
            builder.AddContent(154, emissao.DataDeVencimento.ToString("dd/MM/yyyy"));
            builder.CloseElement();
            builder.AddMarkupContent(155, "\n                            ");
            builder.OpenElement(156, "td");
            builder.AddAttribute(157, "class", "text-end");
            builder.AddContent(158, emissao.NumeroDeEncargos);
            builder.CloseElement();
            builder.AddMarkupContent(159, "\n                            ");
            builder.OpenElement(160, "td");
            builder.AddAttribute(161, "class", "text-end");
            builder.AddContent(162, Euros(emissao.TotalEmitido));
            builder.CloseElement();
            builder.AddMarkupContent(163, "\n                            ");
            builder.OpenElement(164, "td");
            builder.AddAttribute(165, "class", "text-end");
            builder.OpenElement(166, "button");
            builder.AddAttribute(167, "type", "button");
            builder.AddAttribute(168, "class", "btn btn-sm btn-outline-secondary");
            builder.AddAttribute(169, "disabled", aGerar);
            builder.AddAttribute(170, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DescarregarAvisosAsync(emissao)));
            builder.AddContent(171, aGerar ? "A gerar…" : "Avisos (PDF)");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Loads the emission list first and then, for administrators only, the condominium details.
    /// The two calls run one after the other, so if both fail the second message replaces the first
    /// in _erro.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CarregarEmissoesAsync();

        // O texto que explica de onde vêm os valores depende do regime do condomínio
        // e, no valor-fixo, mostra a quota e o fundo de reserva em vigor.
        if (Sessao.CondominioEscolhido && Sessao.EAdministrador)
        {
            try { _condominio = await Api.CondominioAtualAsync(); }
            catch (ErroDaApi erro) { _erro = erro.Message; }
        }
    }

    /// <summary>Emissões já feitas neste condomínio.</summary>
    private async Task CarregarEmissoesAsync()
    {
        // Without a chosen condominium no request is made and _emissoes keeps its value.
        if (!Sessao.CondominioEscolhido) return;
        // On ErroDaApi only the message is kept; other exceptions propagate to the caller.
        try { _emissoes = await Api.ListarEmissoesAsync(); }
        catch (ErroDaApi erro) { _erro = erro.Message; }
    }

    /// <summary>
    /// Handles a valid submit. Blazor re-renders the component at the first incomplete await and
    /// again when the handler finishes. Setting the fields before the API call therefore shows the
    /// busy button and hides the previous result while the request runs.
    /// </summary>
    private async Task EmitirAsync()
    {
        _erro = null;
        _emitida = null;
        _ocupado = true;

        try
        {
            // DateOnly.FromDateTime keeps only the date part of the chosen due date.
            var pedido = new PedidoDeEmissaoDeQuotas(
                _pedido.Ano, _pedido.Mes, DateOnly.FromDateTime(_pedido.Vencimento));

            _emitida = await Api.EmitirQuotasAsync(pedido);
            // Reloads the list so the new emission appears. If this reload fails, _emitida is
            // already set and the success table stays alongside the error.
            await CarregarEmissoesAsync();
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
        finally
        {
            // Placed in finally so the button is re-enabled even when an exception other than
            // ErroDaApi escapes.
            _ocupado = false;
        }
    }

    /// <summary>
    /// Downloads one fraction's notice from the emission just made. The emission id comes from
    /// _emitida, so the method returns early when there is no current result.
    /// </summary>
    private async Task DescarregarAvisoAsync(QuotaEmitida quota)
    {
        if (_emitida is null) return;

        _erro = null;
        _aDescarregar = quota.FracaoId;

        try
        {
            var ficheiro = await Api.AvisoDaFracaoAsync(_emitida.EmissaoId, quota.FracaoId);

            // The file name joins the fraction and the period, with every "/" in the period turned
            // into "-" so the name holds no path separator.
            var nome = $"aviso-{quota.Fracao}-{_emitida.Periodo.Replace('/', '-')}.pdf";

            // The bytes go to IDescarregador with the PDF media type. Exceptions from saving that
            // are not ErroDaApi are not caught here.
            await Descarregador.GuardarAsync(nome, "application/pdf", ficheiro);
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
        finally
        {
            // Reset in finally so the row's button re-enables whatever the outcome.
            _aDescarregar = null;
        }
    }

    /// <summary>
    /// Repete os avisos de uma emissão feita antes, num só PDF.
    /// </summary>
    private async Task DescarregarAvisosAsync(EmissaoRegistada emissao)
    {
        // Unlike DescarregarAvisoAsync, this method needs no _emitida, because the emission id
        // comes from the listed row.
        _erro = null;
        _aDescarregar = emissao.EmissaoId;

        try
        {
            var avisos = await Api.AvisosDaEmissaoAsync(emissao.EmissaoId);

            // The same slash-to-hyphen replacement is applied. The name carries only the period,
            // with no fraction.
            var nome = $"avisos-{emissao.Periodo.Replace('/', '-')}.pdf";
            await Descarregador.GuardarAsync(nome, "application/pdf", avisos);
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
        finally
        {
            _aDescarregar = null;
        }
    }

    /// <summary>
    /// N2 gives two decimals and the group separators of the current culture, e.g. 1234.5 becomes
    /// "1,234.50 €" under an English culture.
    /// </summary>
    private static string Euros(decimal valor) => $"{valor:N2} €";

    /// <summary>
    /// Mutable form model kept apart from the request record because the inputs need settable
    /// properties; EmitirAsync copies it into PedidoDeEmissaoDeQuotas.
    /// </summary>
    private sealed class Formulario
    {
        public int Ano { get; set; }
        public int Mes { get; set; }
        public DateTime Vencimento { get; set; }
    }
}
