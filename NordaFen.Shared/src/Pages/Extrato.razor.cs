/*
 * Shows the account statement of one fraction, identified by FracaoId from the route.
 * OnParametersSetAsync loads the statement through the API whenever parameters are set.
 * BuildRenderTree picks one state in a fixed order: no condominium chosen, error, loading, then
 * the data. The data view has summary cards for balance, overdue amount and optional unapplied
 * credit, then a table of lines with a running balance and a totals footer. All money goes through
 * Euros.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

[Route("/conta-corrente/fracoes/{FracaoId:guid}")]
public class Extrato : ComponentBase
{
    [Inject]
    private EstadoDeSessao Sessao { get; set; } = default!;

    [Inject]
    private ClienteDaApi Api { get; set; } = default!;

    [Parameter]
    public Guid FracaoId { get; set; }

    /// <summary>
    /// Null means not loaded yet. It is reset on every parameter set, so a statement for one
    /// fraction is never shown under another id.
    /// </summary>
    private ExtratoDaFracao? _extrato;
    private string? _erro;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, "Extracto")));
        builder.CloseComponent();

        // Checked before _erro and _extrato, because OnParametersSetAsync loads nothing without a
        // chosen condominium, and those fields would not say why.
        if (!Sessao.CondominioEscolhido)
        {
            builder.AddMarkupContent(3, "<h1>Extracto</h1>\n    ");
            builder.AddMarkupContent(4, "<p>Precisa de escolher um condomínio. <a href=\"/entrar\">Entrar</a></p>");
            return;
        }

        if (_erro != null)
        {
            builder.AddMarkupContent(5, "<h1>Extracto</h1>\n    ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "alert alert-danger");
            builder.AddAttribute(8, "role", "alert");
            builder.AddContent(9, _erro);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n    ");
            builder.AddMarkupContent(11, "<a class=\"btn btn-secondary\" href=\"/conta-corrente\">Voltar</a>");
            return;
        }

        if (_extrato is null)
        {
            builder.AddMarkupContent(12, "<h1>Extracto</h1>\n    ");
            builder.AddMarkupContent(13, "<p><em>A carregar…</em></p>");
            return;
        }

        builder.OpenElement(14, "h1");
        builder.AddMarkupContent(15, "Fracção ");
        builder.AddContent(16, _extrato.Fracao);
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n    ");

        builder.OpenElement(18, "p");
        builder.AddAttribute(19, "class", "text-muted");
        // "0.####" shows up to four decimals and drops trailing zeros, with the current culture's
        // separator: 125.5000 becomes 125.5, and 40 becomes 40.
        builder.AddContent(20, _extrato.Permilagem.ToString("0.####"));
        builder.AddMarkupContent(21, " ‰ · ");
        builder.AddContent(22, _extrato.Linhas.Count);
        builder.AddMarkupContent(23, " movimentos\n    ");
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "row g-3 mb-4");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "col-sm-4");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "card");
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "card-body");
        builder.AddMarkupContent(32, "<h2 class=\"h6 text-muted mb-1\">Saldo</h2>\n                    ");
        builder.OpenElement(33, "p");
        // A positive balance means money owed, as the label below says. Null concatenates as an
        // empty string, so -12.50 gives "h4 mb-0 text-success" and 30 gives "h4 mb-0 ".
        builder.AddAttribute(34, "class", "h4 mb-0 " + (_extrato.Saldo > 0 ? null : "text-success"));
        builder.AddContent(35, Euros(_extrato.Saldo));
        builder.CloseElement();
        builder.AddMarkupContent(36, "\n                    ");
        builder.OpenElement(37, "p");
        builder.AddAttribute(38, "class", "small text-muted mb-0");
        // Three cases on the sign: above zero is debt, below zero is a balance in the fraction's
        // favour, and exactly zero is settled.
        builder.AddContent(39, _extrato.Saldo > 0 ? "em dívida" : _extrato.Saldo < 0 ? "a favor da fracção" : "saldada");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n        ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "col-sm-4");
        builder.OpenElement(43, "div");
        // The red border and red amount appear only when something overdue is still unpaid. At
        // zero the card looks the same as the balance card.
        builder.AddAttribute(44, "class", "card " + (_extrato.EmAtraso > 0 ? "border-danger" : null));
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "card-body");
        builder.AddMarkupContent(47, "<h2 class=\"h6 text-muted mb-1\">Vencido e por pagar</h2>\n                    ");
        builder.OpenElement(48, "p");
        builder.AddAttribute(49, "class", "h4 mb-0 " + (_extrato.EmAtraso > 0 ? "text-danger" : null));
        builder.AddContent(50, Euros(_extrato.EmAtraso));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The third card is rendered only for a positive credit, so otherwise the row holds two
        // columns.
        if (_extrato.CreditoPorImputar > 0)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "col-sm-4");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "card border-success");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "card-body");
            builder.AddMarkupContent(57, "<h2 class=\"h6 text-muted mb-1\">Crédito por aplicar</h2>\n                        ");
            builder.OpenElement(58, "p");
            builder.AddAttribute(59, "class", "h4 mb-0 text-success");
            builder.AddContent(60, Euros(_extrato.CreditoPorImputar));
            builder.CloseElement();
            builder.AddMarkupContent(61, "\n                        ");
            builder.AddMarkupContent(62, "<p class=\"small text-muted mb-0\">recebido sem encargo a que se aplicar</p>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the row that holds the summary cards.
        builder.CloseElement();

        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "table-responsive");
        builder.OpenElement(65, "table");
        builder.AddAttribute(66, "class", "table table-sm table-hover align-middle");
        builder.AddMarkupContent(67, "<thead><tr><th scope=\"col\">Data</th>\n                    <th scope=\"col\">Tipo</th>\n                    <th scope=\"col\">Descrição</th>\n                    <th scope=\"col\" class=\"text-end\">Débito</th>\n                    <th scope=\"col\" class=\"text-end\">Crédito</th>\n                    <th scope=\"col\" class=\"text-end\">Saldo</th></tr></thead>\n            ");

        builder.OpenElement(68, "tbody");
        foreach (LinhaDeExtrato linha in _extrato.Linhas)
        {
            builder.OpenElement(69, "tr");
            // A null class makes Blazor omit the attribute, so only overdue lines carry
            // table-danger.
            builder.AddAttribute(70, "class", linha.EmAtraso ? "table-danger" : null);

            builder.OpenElement(71, "td");
            // In a custom format, "/" becomes the current culture's date separator and is not a
            // literal slash.
            builder.AddContent(72, linha.Data.ToString("dd/MM/yyyy"));
            builder.CloseElement();
            builder.AddMarkupContent(73, "\n                        ");

            builder.OpenElement(74, "td");
            builder.AddContent(75, linha.Tipo);
            if (linha.EmAtraso)
                builder.AddMarkupContent(76, "<span class=\"badge bg-danger ms-1\">em atraso</span>");
            builder.CloseElement();
            builder.AddMarkupContent(77, "\n                        ");

            builder.OpenElement(78, "td");
            builder.AddContent(79, linha.Descricao);
            builder.CloseElement();
            builder.AddMarkupContent(80, "\n                        ");

            builder.OpenElement(81, "td");
            builder.AddAttribute(82, "class", "text-end");
            // A zero debit shows an empty cell rather than "0.00 €", so each line shows only the
            // side it moves. The credit column below works the same way.
            builder.AddContent(83, linha.Debito > 0 ? Euros(linha.Debito) : "");
            builder.CloseElement();
            builder.AddMarkupContent(84, "\n                        ");

            builder.OpenElement(85, "td");
            builder.AddAttribute(86, "class", "text-end text-success");
            builder.AddContent(87, linha.Credito > 0 ? Euros(linha.Credito) : "");
            builder.CloseElement();
            builder.AddMarkupContent(88, "\n                        ");

            builder.OpenElement(89, "td");
            builder.AddAttribute(90, "class", "text-end fw-semibold");
            // This is the running balance after this line, as delivered in the line itself. It is
            // not summed here.
            builder.AddContent(91, Euros(linha.Saldo));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(92, "\n            ");

        // The footer takes TotalDebitado, TotalCreditado and Saldo from the statement object. It
        // does not add up the rendered lines.
        builder.OpenElement(93, "tfoot");
        builder.OpenElement(94, "tr");
        builder.AddAttribute(95, "class", "fw-bold");
        builder.AddMarkupContent(96, "<td colspan=\"3\">Totais</td>\n                    ");
        builder.OpenElement(97, "td");
        builder.AddAttribute(98, "class", "text-end");
        builder.AddContent(99, Euros(_extrato.TotalDebitado));
        builder.CloseElement();
        builder.AddMarkupContent(100, "\n                    ");
        builder.OpenElement(101, "td");
        builder.AddAttribute(102, "class", "text-end");
        builder.AddContent(103, Euros(_extrato.TotalCreditado));
        builder.CloseElement();
        builder.AddMarkupContent(104, "\n                    ");
        builder.OpenElement(105, "td");
        builder.AddAttribute(106, "class", "text-end");
        builder.AddContent(107, Euros(_extrato.Saldo));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(108, "<a class=\"btn btn-secondary\" href=\"/conta-corrente\">Voltar</a>");
    }

    /// <summary>
    /// Runs on first load and again when the route moves to another FracaoId in the same instance.
    /// Without a chosen condominium it returns at once, and the render shows the prompt to log in.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!Sessao.CondominioEscolhido)
            return;

        // Both fields are cleared before the await. Blazor renders once the task is pending, so "A
        // carregar…" appears in place of the previous fraction's data or error.
        _extrato = null;
        _erro = null;
        try
        {
            _extrato = await Api.ExtratoAsync(FracaoId);
        }
        catch (ErroDaApi ex)
        {
            // Only ErroDaApi becomes a message with a Voltar link. Any other exception propagates
            // out of the lifecycle method.
            _erro = ex.Message;
        }
    }

    /// <summary>
    /// N2 means two decimals with group separators in the current culture. Under the invariant
    /// culture, 1234.5 gives "1,234.50 €" and -12.5 gives "-12.50 €".
    /// </summary>
    private static string Euros(decimal valor) => $"{valor:N2} €";
}
