/*
 * Page reached from an invitation link, where a unit owner chooses the password for their account.
 * The invitation token comes from the query string. Without a token the page shows only a warning,
 * and after a successful call it shows a success notice with a sign-in link in place of the form.
 * DefinirAsync checks that both fields match, sends the token and the password to ClienteDaApi,
 * and takes the account's email from the reply. That email decides which view is shown.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>
/// O lado do link do convite: o condómino escolhe a palavra-passe.
/// </summary>
[Route("/definir-senha")]
public class DefinirSenha : ComponentBase
{
    /// <summary>
    /// Filled from the "convite" query-string parameter. A blank or whitespace value makes the page
    /// show only the warning.
    /// </summary>
    [SupplyParameterFromQuery]
    public string? Convite { get; set; }

    [Inject] private ClienteDaApi Api { get; set; } = null!;

    /// <summary>
    /// Holds the two typed values, which the inputs update on every change. The same instance is
    /// the EditForm's model for the page's whole life.
    /// </summary>
    private readonly Formulario _formulario = new();
    /// <summary>
    /// Null until the API confirms the password. Once set, the page shows the success view, and the
    /// form is not drawn again.
    /// </summary>
    private string? _emailDaConta;
    private bool _ocupado;
    private string? _erro;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, "Definir palavra-passe")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Definir palavra-passe</h1>");

        // This check comes before any form is drawn, so DefinirAsync can only run when a token is
        // present, which is why it can read Convite with "!".
        if (string.IsNullOrWhiteSpace(Convite))
        {
            builder.AddMarkupContent(5, "<div class=\"alert alert-warning\">\n        Este endereço está incompleto. Abra o link do email do convite tal como veio, ou peça à administração\n        do condomínio um convite novo.\n    </div>");
            return;
        }

        if (_emailDaConta is not null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "alert alert-success");
            builder.AddAttribute(8, "role", "status");
            builder.AddAttribute(9, "id", "senha-definida");
            builder.AddMarkupContent(10, "\n        Palavra-passe definida. Já pode entrar com o email ");
            builder.OpenElement(11, "strong");
            builder.AddContent(12, _emailDaConta);
            builder.CloseElement();
            builder.AddMarkupContent(13, ".\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n    ");
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "class", "btn btn-primary");
            builder.AddAttribute(17, "href", "/entrar?email=" + Uri.EscapeDataString(_emailDaConta));
            builder.AddContent(18, "Entrar");
            builder.CloseElement();
            return;
        }

        builder.AddMarkupContent(19, "<p>Escolha a palavra-passe com que vai entrar no portal do condomínio.</p>");

        builder.OpenComponent<EditForm>(20);
        builder.AddComponentParameter(21, "Model", _formulario);
        // DefinirAsync runs only through this submit callback.
        builder.AddComponentParameter(22, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, DefinirAsync));
        builder.AddComponentParameter(23, "class", "col-md-5");
        // The EditContext argument is not used; each field is wired to the model by hand below.
        builder.AddAttribute(24, "ChildContent", (RenderFragment<EditContext>)(contexto => campos =>
        {
            campos.OpenElement(25, "div");
            campos.AddAttribute(26, "class", "mb-3");
            campos.AddMarkupContent(27, "<label class=\"form-label\" for=\"senha\">Palavra-passe</label>\n            ");
            campos.OpenComponent<InputText>(28);
            campos.AddComponentParameter(29, "id", "senha");
            campos.AddComponentParameter(30, "type", "password");
            campos.AddComponentParameter(31, "class", "form-control");
            campos.AddComponentParameter(32, "autocomplete", "new-password");
            campos.AddComponentParameter(33, "Value", _formulario.Senha);
            // Writes each change straight into the model, so DefinirAsync reads the latest text.
            campos.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => { _formulario.Senha = valor; }));
            // InputText needs this expression to identify its field in the EditContext; without it
            // the component throws when rendered.
            campos.AddComponentParameter(35, "ValueExpression", (Expression<Func<string>>)(() => _formulario.Senha));
            campos.CloseComponent();
            campos.AddMarkupContent(36, "\n            ");
            // The password rules are only shown to the user. This page itself checks only that the
            // two fields match.
            campos.AddMarkupContent(37, "<div class=\"form-text\">\n                Pelo menos 10 caracteres, com maiúsculas, minúsculas, algarismos e um símbolo (por exemplo ! ou #).\n            </div>");
            campos.CloseElement();
            campos.AddMarkupContent(38, "\n        ");

            campos.OpenElement(39, "div");
            campos.AddAttribute(40, "class", "mb-3");
            campos.AddMarkupContent(41, "<label class=\"form-label\" for=\"confirmacao\">Repita a palavra-passe</label>\n            ");
            campos.OpenComponent<InputText>(42);
            campos.AddComponentParameter(43, "id", "confirmacao");
            campos.AddComponentParameter(44, "type", "password");
            campos.AddComponentParameter(45, "class", "form-control");
            campos.AddComponentParameter(46, "autocomplete", "new-password");
            campos.AddComponentParameter(47, "Value", _formulario.Confirmacao);
            campos.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => { _formulario.Confirmacao = valor; }));
            campos.AddComponentParameter(49, "ValueExpression", (Expression<Func<string>>)(() => _formulario.Confirmacao));
            campos.CloseComponent();
            campos.CloseElement();
            campos.AddMarkupContent(50, "\n        ");

            campos.OpenElement(51, "button");
            campos.AddAttribute(52, "class", "btn btn-primary");
            campos.AddAttribute(53, "type", "submit");
            // Disabled while the request runs, so a second submit cannot start in the meantime.
            campos.AddAttribute(54, "disabled", _ocupado);
            campos.AddContent(55, "Definir");
            campos.CloseElement();
        }));
        builder.CloseComponent();

        if (_erro is not null)
        {
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "alert alert-danger mt-3");
            builder.AddAttribute(58, "role", "alert");
            builder.AddContent(59, _erro);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Clears the previous error first. A mismatch returns before _ocupado is set, so the button
    /// stays enabled.
    /// </summary>
    private async Task DefinirAsync()
    {
        _erro = null;
        // Plain ordinal comparison: the two entries must match exactly, including letter case and
        // spaces.
        if (_formulario.Senha != _formulario.Confirmacao)
        {
            _erro = "As duas palavras-passe não são iguais.";
            return;
        }
        _ocupado = true;
        try
        {
            // The reply's email becomes _emailDaConta, which moves the page to the success view.
            var definida = await Api.DefinirSenhaAsync(Convite!, _formulario.Senha);
            _emailDaConta = definida.Email;
        }
        catch (ErroDaApi exc)
        {
            // Only ErroDaApi is shown on the page. The form stays filled in so the user can try
            // again.
            _erro = exc.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// Form model with both fields starting as empty strings, so the inputs and the comparison
    /// never see null.
    /// </summary>
    private sealed class Formulario
    {
        public string Senha { get; set; } = string.Empty;

        public string Confirmacao { get; set; } = string.Empty;
    }
}
