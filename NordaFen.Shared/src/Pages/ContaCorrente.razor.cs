/*
 * Renders the current-account summary page for the chosen condominium: a page title, two cards
 * with totals, a table with one row per unit and a closing note. OnInitializedAsync loads the
 * summary once through the API into _resumo, or keeps the API error message in _erro.
 * BuildRenderTree then shows exactly one of four states, checked in order: no condominium chosen,
 * error, still loading, or the full page. Both methods check the session first, so without a
 * chosen condominium the API is never called. The static helpers format amounts and pick the CSS
 * classes that mark debt and credit.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>
/// A síntese da conta corrente: em dívida, em atraso e a tabela fracção a
/// fracção.
///
/// A soma do total em dívida considera apenas as fracções devedoras
/// (servidor), de modo que uma fracção com crédito no mês seguinte não
/// esconde a dívida de outra.
/// </summary>
[Route("/conta-corrente")]
public class ContaCorrente : ComponentBase
{
    [Inject] private EstadoDeSessao Sessao { get; set; } = default!;
    [Inject] private ClienteDaApi Api { get; set; } = default!;

    /// <summary>
    /// Stays null until the load completes. Null with no error means the data is still loading.
    /// </summary>
    private ResumoDeContasCorrentes? _resumo;
    /// <summary>
    /// When set, this takes precedence over the summary. It holds the message of the caught API
    /// error.
    /// </summary>
    private string? _erro;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The fragment builds its own child content, so the 2 here does not clash with the outer
        // sequence numbers.
        RenderFragment titulo = conteudo => conteudo.AddContent(2, "Conta corrente");
        // Each sequence number is a fixed literal per call site, which lets the renderer match
        // frames between renders. Numbers must not be computed or reordered.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", titulo);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Conta corrente</h1>");

        // This check comes first, so an unauthenticated visit shows only the sign-in prompt.
        if (!Sessao.CondominioEscolhido)
        {
            builder.AddMarkupContent(5, "<p>Precisa de escolher um condomínio. <a href=\"/entrar\">Entrar</a></p>");
            return;
        }

        // This check must come before the null check. After a failed load _resumo stays null, and
        // the page would otherwise show the loading text forever.
        if (_erro != null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "alert alert-danger");
            builder.AddAttribute(8, "role", "alert");
            builder.AddContent(9, _erro);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n    ");
            builder.AddMarkupContent(11, "<a class=\"btn btn-secondary\" href=\"/entrar\">Voltar a entrar</a>");
            return;
        }

        // Blazor renders once while OnInitializedAsync is still awaiting, and this branch covers
        // that render. It renders again after the await completes.
        if (_resumo == null)
        {
            builder.AddMarkupContent(12, "<p><em>A carregar…</em></p>");
            return;
        }

        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "text-muted");
        builder.AddContent(15, _resumo.Condominio);
        builder.CloseElement();

        // Cartões com os totais.
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "row g-3 mb-4");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "col-sm-6 col-lg-4");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "card");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "card-body");
        builder.AddMarkupContent(24, "<h2 class=\"h6 text-muted mb-1\">Em dívida</h2>\n                    ");
        builder.OpenElement(25, "p");
        builder.AddAttribute(26, "class", "h4 mb-0");
        builder.AddContent(27, Euros(_resumo.TotalEmDivida));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n        ");

        // Only a strictly positive amount counts as overdue. Zero, or a negative value, leaves the
        // card unhighlighted.
        var haAtraso = _resumo.TotalEmAtraso > 0m;
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "col-sm-6 col-lg-4");
        builder.OpenElement(31, "div");
        // When haAtraso is false, concatenating null gives "card " with a trailing space, which
        // the browser ignores.
        builder.AddAttribute(32, "class", "card " + (haAtraso ? "border-danger" : null));
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "card-body");
        builder.AddMarkupContent(35, "<h2 class=\"h6 text-muted mb-1\">Vencido e por pagar</h2>\n                    ");
        builder.OpenElement(36, "p");
        builder.AddAttribute(37, "class", "h4 mb-0 " + (haAtraso ? "text-danger" : null));
        builder.AddContent(38, Euros(_resumo.TotalEmAtraso));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Tabela fracção a fracção.
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "table-responsive");
        builder.OpenElement(41, "table");
        builder.AddAttribute(42, "class", "table table-striped align-middle");
        builder.AddMarkupContent(43,
            "<thead><tr><th scope=\"col\">Fracção</th>\n" +
            "                    <th scope=\"col\" class=\"text-end\">Permilagem</th>\n" +
            "                    <th scope=\"col\" class=\"text-end\">Saldo</th>\n" +
            "                    <th scope=\"col\" class=\"text-end\">Em atraso</th>\n" +
            "                    <th scope=\"col\"></th></tr></thead>\n            ");
        builder.OpenElement(44, "tbody");

        // Every iteration reuses sequence numbers 45 to 67. Rows are matched between renders by
        // their position in the list.
        foreach (var fracao in _resumo.Fracoes)
        {
            var emAtraso = fracao.EmAtraso > 0m;

            builder.OpenElement(45, "tr");

            builder.OpenElement(46, "th");
            builder.AddAttribute(47, "scope", "row");
            builder.AddContent(48, fracao.Fracao);
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n                        ");

            builder.OpenElement(50, "td");
            builder.AddAttribute(51, "class", "text-end");
            // Shows up to four decimals and drops trailing zeros. For example, 125.5000 becomes
            // "125.5" and 0.12345 becomes "0.1235", using the current culture's separator.
            builder.AddContent(52, fracao.Permilagem.ToString("0.####"));
            builder.CloseElement();
            builder.AddMarkupContent(53, "\n                        ");

            builder.OpenElement(54, "td");
            builder.AddAttribute(55, "class", "text-end " + ClasseDoSaldo(fracao.Saldo));
            builder.AddContent(56, Saldo(fracao.Saldo));
            builder.CloseElement();
            builder.AddMarkupContent(57, "\n                        ");

            builder.OpenElement(58, "td");
            builder.AddAttribute(59, "class", "text-end " + (emAtraso ? "text-danger fw-bold" : null));
            // Zero or a credit shows an em dash instead of "0,00 €".
            builder.AddContent(60, emAtraso ? Euros(fracao.EmAtraso) : "—");
            builder.CloseElement();
            builder.AddMarkupContent(61, "\n                        ");

            builder.OpenElement(62, "td");
            builder.AddAttribute(63, "class", "text-end");
            builder.OpenElement(64, "a");
            builder.AddAttribute(65, "class", "btn btn-sm btn-outline-secondary");
            // Links to the per-unit statement page by its id, not by the displayed unit name.
            builder.AddAttribute(66, "href", $"/conta-corrente/fracoes/{fracao.FracaoId}");
            builder.AddContent(67, "Extracto");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(68,
            "<p class=\"text-muted small\">\n" +
            "        Saldo positivo é dívida da fracção ao condomínio; negativo é crédito a favor dela.\n" +
            "        O total em dívida soma só as fracções devedoras, para que um crédito não esconda\n" +
            "        a dívida de outra.\n" +
            "    </p>");
    }

    /// <summary>
    /// Runs once per component instance. Only ErroDaApi is turned into a message; any other
    /// exception propagates out of the component.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!Sessao.CondominioEscolhido)
        {
            return;
        }

        try
        {
            _resumo = await Api.ResumoDeContasAsync();
        }
        catch (ErroDaApi ex)
        {
            _erro = ex.Message;
        }
    }

    /// <summary>
    /// N2 follows the current culture. Under en-US, 1234.5 becomes "1,234.50 €", and a negative
    /// value keeps its minus sign.
    /// </summary>
    private static string Euros(decimal valor) => valor.ToString("N2") + " €";

    /// Em euros, quando há saldo; caso contrário um travessão.
    private static string Saldo(decimal saldo) =>
        saldo == 0m ? "—" : Euros(saldo);

    /// <summary>
    /// Matches the note at the bottom of the page. A positive balance is debt and is shown bold, a
    /// negative one is credit and is shown green, and zero is muted, where Saldo also shows a dash.
    /// </summary>
    private static string ClasseDoSaldo(decimal saldo) =>
        saldo > 0m ? "fw-bold"
        : saldo < 0m ? "text-success"
        : "text-muted";
}
