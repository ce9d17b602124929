/*
 * Shows and edits the chosen condominium's yearly budget for the year in the Ano field.
 * CarregarAsync loads it on init and again whenever that field changes; a null result means no
 * budget exists yet, and administrators then get a button to open one. While it is unapproved,
 * administrators can add or remove rubricas and approve it with an assembly date. Each change goes
 * through Executar, which stores the budget the API returns, so no reload follows. _aCarregar,
 * _ocupado and _erro drive the loading text, disabled buttons and error banner.
 */
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using NordaFen.Contracts.Orcamentos;
using NordaFen.Shared;
using NordaFen.Shared.Componentes;
using NordaFen.Shared.Layout;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>O orçamento do ano e as rubricas de despesa que o compõem.</summary>
[Route("/orcamentos")]
public class Orcamentos : ComponentBase
{
    [Inject]
    private EstadoDeSessao Sessao { get; set; } = default!;

    [Inject]
    private ClienteDaApi Api { get; set; } = default!;

    /// <summary>
    /// Starts at the current year by the local clock; the Ano input writes here and triggers a
    /// reload.
    /// </summary>
    private int _ano = DateTime.Now.Year;
    /// <summary>
    /// Null both before the first load and when the API reports no budget for the year; the render
    /// tells these apart through _aCarregar.
    /// </summary>
    private OrcamentoDetalhado? _orcamento;

    /// <summary>
    /// Readonly, so the EditForm always receives the same Model instance; the form's inputs write
    /// into it and AcrescentarAsync clears it after a successful add.
    /// </summary>
    private readonly Rubrica _novaRubrica = new();

    /// <summary>
    /// Defaults to today's date; only its date part is sent, through DateOnly in AprovarAsync.
    /// </summary>
    private DateTime _dataDaAssembleia = DateTime.Now.Date;
    /// <summary>
    /// True from construction, so the first render shows the loading text and hides the open-budget
    /// button before CarregarAsync has answered.
    /// </summary>
    private bool _aCarregar = true;
    private string? _erro;
    /// <summary>
    /// Set by Executar for the length of an API call; it disables the open, remove, add and approve
    /// buttons.
    /// </summary>
    private bool _ocupado;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
        {
            __builder2.AddMarkupContent(2, "Orçamentos");
        }
        ));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Orçamento anual</h1>");
// Without a chosen condominium only a sign-in link is shown; CarregarAsync also skips the API in
// that case.
if (!Sessao.CondominioEscolhido)
{
        builder.AddMarkupContent(5, "<p>Precisa de escolher um condomínio. <a href=\"/entrar\">Entrar</a></p>");
}
else
{
        builder.AddMarkupContent(6, "<p class=\"text-muted\">\n        O orçamento votado em assembleia fixa o valor das quotas do ano. Cada emissão\n        mensal vai buscar aqui o montante a repartir pelas fracções.\n    </p>");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row g-2 align-items-end col-lg-7 mb-4");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-auto");
        builder.AddMarkupContent(11, "<label class=\"form-label\" for=\"ano\">Ano</label>\n            ");
        builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputNumber<int>>(12);
        builder.AddComponentParameter(13, "id", "ano");
        builder.AddComponentParameter(14, "class", "form-control");
        builder.AddComponentParameter(15, "Value", _ano);
        // Setting _ano and then awaiting CarregarAsync means each committed year value fetches
        // that year's budget; CarregarAsync sets _aCarregar first, so the loading text replaces
        // the old year's view meanwhile.
        builder.AddComponentParameter(16, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, async (int __value) =>
        {
            _ano = __value;
            await CarregarAsync();
        }, _ano));
        builder.AddComponentParameter(17, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<int>>)(() => _ano));
        builder.CloseComponent();
        builder.CloseElement();
// Shown only after a load has finished with no budget, and only to administrators; clicking it
// creates the budget for the year held in _ano.
if (_orcamento is null && !_aCarregar && Sessao.EAdministrador)
{
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "col-auto");
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "btn btn-primary");
        builder.AddAttribute(22, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CriarAsync));
        builder.AddAttribute(23, "disabled", _ocupado);
        builder.AddMarkupContent(24, "\n                    Abrir orçamento de ");
        builder.AddContent(25, _ano);
        builder.CloseElement();
        builder.CloseElement();
}
        builder.CloseElement();
if (_erro is not null)
{
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "alert alert-danger");
        builder.AddAttribute(28, "role", "alert");
        builder.AddContent(29, _erro);
        builder.CloseElement();
}
// Three mutually exclusive views: loading text, a no-budget note for _ano, or the full budget; an
// error banner, when set, sits above whichever applies.
if (_aCarregar)
{
        builder.AddMarkupContent(30, "<p><em>A carregar…</em></p>");
}
else if (_orcamento is null)
{
        builder.OpenElement(31, "p");
        builder.AddAttribute(32, "class", "text-muted");
        builder.AddMarkupContent(33, "Ainda não há orçamento para ");
        builder.AddContent(34, _ano);
        builder.AddContent(35, ".");
        builder.CloseElement();
}
else
{
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "d-flex align-items-center gap-3 mb-3");
        builder.OpenElement(38, "span");
        // Green badge when approved, grey otherwise; the badge text itself comes from Estado.
        builder.AddAttribute(39, "class", "badge " + (_orcamento.Aprovado ? "bg-success" : "bg-secondary") + " fs-6");
        builder.AddContent(40, _orcamento.Estado);
        builder.CloseElement();
// The property pattern binds the approval date only when it is not null, so a budget without that
// date shows no assembly line.
if (_orcamento.DataDeAprovacao is { } aprovado)
{
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "text-muted small");
        builder.AddMarkupContent(43, "\n                    Aprovado em assembleia de ");
        builder.AddContent(44, aprovado.ToString("dd/MM/yyyy"));
        builder.CloseElement();
}
        builder.CloseElement();
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "row g-3 mb-4");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "col-sm-6 col-lg-4");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "card");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "card-body");
        builder.AddMarkupContent(53, "<h2 class=\"h6 text-muted mb-1\">Total do ano</h2>\n                        ");
        builder.OpenElement(54, "p");
        builder.AddAttribute(55, "class", "h4 mb-0");
        builder.AddContent(56, Euros(_orcamento.TotalAnual));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
if (_orcamento.ValoresMensais.Count > 0)
{
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "col-sm-6 col-lg-4");
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "card");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "card-body");
        builder.AddMarkupContent(63, "<h2 class=\"h6 text-muted mb-1\">Por mês</h2>\n                            ");
        builder.OpenElement(64, "p");
        builder.AddAttribute(65, "class", "h4 mb-0");
        builder.AddContent(66, Euros(_orcamento.ValoresMensais.Min()));
if (_orcamento.ValoresMensais.Min() != _orcamento.ValoresMensais.Max())
{
        builder.OpenElement(67, "span");
        builder.AddAttribute(68, "class", "fs-6 text-muted");
        builder.AddContent(69, " a ");
        builder.AddContent(70, Euros(_orcamento.ValoresMensais.Max()));
        builder.CloseElement();
}
        builder.CloseElement();
if (_orcamento.ValoresMensais.Min() != _orcamento.ValoresMensais.Max())
{
        builder.AddMarkupContent(71, "<p class=\"small text-muted mb-0\">\n                                    Os cêntimos que não dividem por 12 vão aos primeiros meses.\n                                </p>");
}
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
}
        builder.CloseElement();
        builder.AddMarkupContent(72, "<h2 class=\"h5\">Rubricas</h2>");
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "table-responsive");
        builder.OpenElement(75, "table");
        builder.AddAttribute(76, "class", "table table-striped align-middle");
        builder.AddMarkupContent(77, "<thead><tr><th scope=\"col\">Despesa prevista</th>\n                        <th scope=\"col\" class=\"text-end\">Valor anual</th>\n                        <th scope=\"col\" class=\"text-end\">Por mês</th>\n                        <th scope=\"col\"></th></tr></thead>\n                ");
        builder.OpenElement(78, "tbody");
        // Each row's monthly figure is ValorAnual divided by 12 and rounded only when formatted,
        // e.g. 100 shows 8.33 from 8.333…; it is computed here, apart from the API's
        // ValoresMensais that the cards and footer use.
        foreach (var rubrica in _orcamento.Rubricas)
        {
        builder.OpenElement(79, "tr");
        builder.OpenElement(80, "th");
        builder.AddAttribute(81, "scope", "row");
        builder.AddContent(82, rubrica.Descricao);
        builder.CloseElement();
        builder.AddMarkupContent(83, "\n                            ");
        builder.OpenElement(84, "td");
        builder.AddAttribute(85, "class", "text-end");
        builder.AddContent(86, Euros(rubrica.ValorAnual));
        builder.CloseElement();
        builder.AddMarkupContent(87, "\n                            ");
        builder.OpenElement(88, "td");
        builder.AddAttribute(89, "class", "text-end text-muted");
        builder.AddContent(90, Euros(rubrica.ValorAnual / 12m));
        builder.CloseElement();
        builder.AddMarkupContent(91, "\n                            ");
        builder.OpenElement(92, "td");
        builder.AddAttribute(93, "class", "text-end");
// Removal is offered only on an unapproved budget and only to administrators, the same condition
// that guards the add and approve forms below.
if (!_orcamento.Aprovado && Sessao.EAdministrador)
{
        builder.OpenElement(94, "button");
        builder.AddAttribute(95, "type", "button");
        builder.AddAttribute(96, "class", "btn btn-sm btn-outline-danger");
        builder.AddAttribute(97, "disabled", _ocupado);
        // The lambda captures the loop's rubrica, which C# scopes per iteration, so each button
        // removes the rubrica of its own row.
        builder.AddAttribute(98, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => RemoverAsync(rubrica)));
        builder.AddMarkupContent(99, "\n                                        Remover\n                                    ");
        builder.CloseElement();
}
        builder.CloseElement();
        builder.CloseElement();
}
// An empty Rubricas list gets a placeholder row; the same empty count also disables the approve
// button.
if (_orcamento.Rubricas.Count == 0)
{
        builder.AddMarkupContent(100, "<tr><td colspan=\"4\" class=\"text-muted\">Nenhuma rubrica ainda.</td></tr>");
}
        builder.CloseElement();
        builder.AddMarkupContent(101, "\n                ");
        builder.OpenElement(102, "tfoot");
        builder.OpenElement(103, "tr");
        builder.AddAttribute(104, "class", "fw-bold");
        builder.AddMarkupContent(105, "<td>Total</td>\n                        ");
        builder.OpenElement(106, "td");
        builder.AddAttribute(107, "class", "text-end");
        builder.AddContent(108, Euros(_orcamento.TotalAnual));
        builder.CloseElement();
        builder.AddMarkupContent(109, "\n                        ");
        builder.OpenElement(110, "td");
        builder.AddAttribute(111, "class", "text-end");
        // The footer shows the first monthly value, or a dash when the API sent none; the Count
        // check is needed because indexing [0] on an empty list throws.
        builder.AddContent(112, _orcamento.ValoresMensais.Count > 0 ? Euros(_orcamento.ValoresMensais[0]) : "—");
        builder.CloseElement();
        builder.AddMarkupContent(113, "\n                        <td></td>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
// The add form and the approval card exist only while the budget is unapproved and the user is an
// administrator.
if (!_orcamento.Aprovado && Sessao.EAdministrador)
{
        builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.EditForm>(114);
        builder.AddComponentParameter(115, "Model", _novaRubrica);
        // AcrescentarAsync runs only when the EditContext built over _novaRubrica reports the form
        // valid on submit.
        builder.AddComponentParameter(116, "OnValidSubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Forms.EditContext>(this, AcrescentarAsync));
        builder.AddComponentParameter(117, "class", "row g-2 align-items-end col-lg-8 mb-4");
        builder.AddAttribute(118, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((Microsoft.AspNetCore.Components.Forms.EditContext context) => (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
        {
            __builder2.OpenElement(119, "div");
            __builder2.AddAttribute(120, "class", "col-sm-6");
            __builder2.AddMarkupContent(121, "<label class=\"form-label\" for=\"descricao\">Despesa</label>\n                    ");
            __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputText>(122);
            __builder2.AddComponentParameter(123, "id", "descricao");
            __builder2.AddComponentParameter(124, "class", "form-control");
            __builder2.AddComponentParameter(125, "placeholder", "Limpeza das partes comuns");
            __builder2.AddComponentParameter(126, "Value", _novaRubrica.Descricao);
            __builder2.AddComponentParameter(127, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _novaRubrica.Descricao = __value, _novaRubrica.Descricao));
            __builder2.AddComponentParameter(128, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => _novaRubrica.Descricao));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(129, "\n                ");
            __builder2.OpenElement(130, "div");
            __builder2.AddAttribute(131, "class", "col-sm-3");
            __builder2.AddMarkupContent(132, "<label class=\"form-label\" for=\"valor\">Valor anual (€)</label>\n                    ");
            __builder2.OpenComponent<InputDecimal<decimal>>(133);
            __builder2.AddComponentParameter(134, "id", "valor");
            __builder2.AddComponentParameter(135, "class", "form-control");
            __builder2.AddComponentParameter(136, "Value", _novaRubrica.ValorAnual);
            __builder2.AddComponentParameter(137, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, (decimal __value) => _novaRubrica.ValorAnual = __value, _novaRubrica.ValorAnual));
            __builder2.AddComponentParameter(138, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<decimal>>)(() => _novaRubrica.ValorAnual));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(139, "\n                ");
            __builder2.OpenElement(140, "div");
            __builder2.AddAttribute(141, "class", "col-sm-3");
            __builder2.OpenElement(142, "button");
            __builder2.AddAttribute(143, "class", "btn btn-secondary w-100");
            __builder2.AddAttribute(144, "type", "submit");
            // Disabled while a call through Executar is running, which blocks a second submit of
            // the same rubrica.
            __builder2.AddAttribute(145, "disabled", _ocupado);
            __builder2.AddMarkupContent(146, "\n                        Acrescentar\n                    ");
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        ));
        builder.CloseComponent();
        builder.OpenElement(147, "div");
        builder.AddAttribute(148, "class", "card border-success");
        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "card-body");
        builder.AddMarkupContent(151, "<h2 class=\"h6\">Aprovar em assembleia</h2>\n                    ");
        builder.AddMarkupContent(152, "<p class=\"small text-muted\">\n                        Depois de aprovado o orçamento fecha-se: as rubricas deixam de poder\n                        ser alteradas e passa a ser dele que saem as quotas. Alterar o que foi\n                        votado exige nova assembleia.\n                    </p>\n                    ");
        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "row g-2 align-items-end");
        builder.OpenElement(155, "div");
        builder.AddAttribute(156, "class", "col-auto");
        builder.AddMarkupContent(157, "<label class=\"form-label\" for=\"assembleia\">Data da assembleia</label>\n                            ");
        builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputDate<DateTime>>(158);
        builder.AddComponentParameter(159, "id", "assembleia");
        builder.AddComponentParameter(160, "class", "form-control");
        builder.AddComponentParameter(161, "Value", _dataDaAssembleia);
        builder.AddComponentParameter(162, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, (DateTime __value) => _dataDaAssembleia = __value, _dataDaAssembleia));
        builder.AddComponentParameter(163, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<DateTime>>)(() => _dataDaAssembleia));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(164, "\n                        ");
        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "col-auto");
        builder.OpenElement(167, "button");
        builder.AddAttribute(168, "class", "btn btn-success");
        builder.AddAttribute(169, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AprovarAsync));
        // Approval needs at least one rubrica and no call in flight.
        builder.AddAttribute(170, "disabled", _ocupado || _orcamento.Rubricas.Count == 0);
        builder.AddMarkupContent(171, "\n                                Aprovar orçamento de ");
        builder.AddContent(172, _orcamento.Ano);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
}
}
    }
    }

    /// <summary>
    /// Loads the budget for the starting _ano once, on first initialisation; later loads come only
    /// from the Ano input.
    /// </summary>
    protected override async Task OnInitializedAsync() => await CarregarAsync();

    /// <summary>
    /// Reads the budget for _ano into _orcamento, with _aCarregar true for the duration so the view
    /// shows the loading text. Only ErroDaApi is caught and turned into _erro; other exceptions
    /// propagate, and the finally still clears the flag.
    /// </summary>
    private async Task CarregarAsync()
    {
        // With no condominium chosen there is nothing to fetch, so the flag is cleared and the API
        // is not called.
        if (!Sessao.CondominioEscolhido)
        {
            _aCarregar = false;
            return;
        }

        _aCarregar = true;
        _erro = null;
        try
        {
            // A null result is valid and means the year has no budget yet.
            _orcamento = await Api.OrcamentoDoAnoAsync(_ano);
        }
        catch (ErroDaApi e)
        {
            _erro = e.Message;
        }
        finally
        {
            _aCarregar = false;
        }
    }

    /// <summary>
    /// Opens a budget for the year in the Ano field; Executar stores the returned budget, so the
    /// new budget appears without a reload.
    /// </summary>
    private Task CriarAsync() => Executar(() => Api.CriarOrcamentoAsync(_ano));

    /// <summary>
    /// Sends the form's description and yearly value for the loaded budget's year. The fields are
    /// cleared only after the API returns, so a failed add leaves the entry in place for another
    /// try.
    /// </summary>
    private Task AcrescentarAsync() => Executar(async () =>
    {
        // _orcamento is not null here because the add form is rendered only while a budget is
        // shown.
        var actualizado = await Api.AcrescentarRubricaAsync(
            _orcamento!.Ano, new PedidoDeRubrica(_novaRubrica.Descricao, _novaRubrica.ValorAnual));
        _novaRubrica.Descricao = string.Empty;
        _novaRubrica.ValorAnual = 0m;
        return actualizado;
    });

    /// <summary>
    /// Targets the loaded budget's year rather than _ano, using the Id of the rubrica whose row
    /// holds the button.
    /// </summary>
    private Task RemoverAsync(RubricaDoOrcamentoDto rubrica)
        => Executar(() => Api.RemoverRubricaAsync(_orcamento!.Ano, rubrica.Id));

    /// <summary>
    /// DateOnly.FromDateTime drops the time of day, so only the chosen assembly date reaches the
    /// request.
    /// </summary>
    private Task AprovarAsync() => Executar(() =>
        Api.AprovarOrcamentoAsync(_orcamento!.Ano, new PedidoDeAprovacao(DateOnly.FromDateTime(_dataDaAssembleia))));

    /// <summary>
    /// Shared wrapper for each change: it clears the old error, marks the page busy, awaits the
    /// action and stores the budget it returns as the new _orcamento. An ErroDaApi becomes the
    /// error message and leaves _orcamento unchanged; other exceptions propagate. The finally
    /// clears _ocupado in both cases, so the buttons re-enable.
    /// </summary>
    private async Task Executar(Func<Task<OrcamentoDetalhado>> accao)
    {
        _erro = null;
        // Set before the first await, so the render Blazor performs while the handler's task is
        // pending already shows the buttons disabled.
        _ocupado = true;
        try
        {
            _orcamento = await accao();
        }
        catch (ErroDaApi e)
        {
            _erro = e.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// Formats with two decimals and group separators in the current culture, then appends the euro
    /// sign, e.g. 1234.5 gives "1,234.50 €" under an English culture.
    /// </summary>
    private static string Euros(decimal valor) => valor.ToString("N2") + " €";

    /// <summary>
    /// Mutable form model for a new rubrica; it lives only on this page and is turned into a
    /// PedidoDeRubrica when submitted.
    /// </summary>
    private sealed class Rubrica
    {
        public string Descricao { get; set; } = string.Empty;
        public decimal ValorAnual { get; set; }
    }
}
