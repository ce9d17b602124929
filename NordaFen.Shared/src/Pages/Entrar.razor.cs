/*
 * Login page, built as a hand-written render tree. When the session is not authenticated it shows
 * an email and password form. Otherwise it lists the condominiums on the session, with a link to
 * create one and a sign-out button. OnInitializedAsync may send an unauthenticated visitor to
 * /primeira-conta, and OnParametersSet prefills the email from the query string. EntrarAsync,
 * EscolherAsync and SairAsync share _ocupado and _erro, and each render reads both to disable the
 * buttons and show the last API error.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

[Route("/entrar")]
public class Entrar : ComponentBase
{
    // não é um modelo da base de dados — só serve para este ecrã
    private sealed class Credenciais
    {
        public string Email { get; set; } = string.Empty;
        public string Senha { get; set; } = string.Empty;
    }

    /// <summary>
    /// One instance for the component's whole life: the EditForm takes it as Model, the inputs
    /// write into it, and EntrarAsync reads it, so all of them see the same values.
    /// </summary>
    private readonly Credenciais _credenciais = new();

    [Inject]
    private NavigationManager Navegacao { get; set; } = default!;

    [Inject]
    private EstadoDeSessao Sessao { get; set; } = default!;

    [Inject]
    private ClienteDaApi Api { get; set; } = default!;

    /// <summary>Vem da ficha de fração (<c>/entrar?email=…</c>): o administrador pede ao
    /// condómino para entrar, e ele não tem de escrever o email outra vez.</summary>
    [SupplyParameterFromQuery]
    public string? Email { get; set; }

    // uma chamada de cada vez: enquanto há uma em curso, os botões ficam desativados
    private bool _ocupado;
    /// <summary>
    /// Holds the message of the last ErroDaApi. Each handler clears it when it starts, and it is
    /// rendered below whichever branch is shown.
    /// </summary>
    private string? _erro;

    /// <summary>
    /// Sequence numbers are fixed per source position, not per output item, so the condominium loop
    /// emits the same numbers 48 to 58 on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, "Entrar")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Entrar</h1>");

        // The branch depends only on Sessao.Autenticado, so after a successful EntrarAsync the
        // next render swaps the form for the condominium list.
        if (!Sessao.Autenticado)
        {
            builder.OpenComponent<EditForm>(5);
            builder.AddComponentParameter(6, "Model", _credenciais);
            // Runs only after the form's EditContext validates with no errors. The EditContext
            // argument is not used by EntrarAsync.
            builder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, EntrarAsync));
            builder.AddComponentParameter(8, "class", "col-md-5");
            // The EditContext handed in as context is ignored; the fields bind straight to
            // _credenciais.
            builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => formulario =>
            {
                formulario.OpenComponent<DataAnnotationsValidator>(10);
                formulario.CloseComponent();
                formulario.AddMarkupContent(11, "\n\n        ");

                formulario.OpenElement(12, "div");
                formulario.AddAttribute(13, "class", "mb-3");
                formulario.AddMarkupContent(14, "<label class=\"form-label\" for=\"email\">Endereço de correio</label>\n            ");
                formulario.OpenComponent<InputText>(15);
                formulario.AddComponentParameter(16, "id", "email");
                formulario.AddComponentParameter(17, "class", "form-control");
                formulario.AddComponentParameter(18, "autocomplete", "username");
                // Value, ValueChanged and ValueExpression together give InputText two-way binding.
                // The expression tells the EditContext which field the value belongs to, for
                // validation and change tracking.
                formulario.AddComponentParameter(19, "Value", _credenciais.Email);
                formulario.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _credenciais.Email = valor));
                formulario.AddComponentParameter(21, "ValueExpression", (Expression<Func<string>>)(() => _credenciais.Email));
                formulario.CloseComponent();
                formulario.CloseElement();
                formulario.AddMarkupContent(22, "\n\n        ");

                formulario.OpenElement(23, "div");
                formulario.AddAttribute(24, "class", "mb-3");
                formulario.AddMarkupContent(25, "<label class=\"form-label\" for=\"senha\">Senha</label>\n            ");
                formulario.OpenComponent<InputText>(26);
                formulario.AddComponentParameter(27, "id", "senha");
                formulario.AddComponentParameter(28, "type", "password");
                formulario.AddComponentParameter(29, "class", "form-control");
                formulario.AddComponentParameter(30, "autocomplete", "current-password");
                formulario.AddComponentParameter(31, "Value", _credenciais.Senha);
                formulario.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _credenciais.Senha = valor));
                formulario.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => _credenciais.Senha));
                formulario.CloseComponent();
                formulario.CloseElement();
                formulario.AddMarkupContent(34, "\n\n        ");

                formulario.OpenElement(35, "button");
                formulario.AddAttribute(36, "class", "btn btn-primary");
                formulario.AddAttribute(37, "type", "submit");
                // With a bool value, Blazor writes disabled when it is true and leaves the
                // attribute out when it is false, so the button stays clickable while idle.
                formulario.AddAttribute(38, "disabled", _ocupado);
                formulario.AddContent(39, _ocupado ? "A entrar…" : "Entrar");
                formulario.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(40, "p");
            builder.AddMarkupContent(41, "Sessão de ");
            builder.OpenElement(42, "strong");
            builder.AddContent(43, Sessao.Nome);
            builder.CloseElement();
            builder.AddMarkupContent(44, ". Escolha o condomínio em que quer trabalhar.");
            builder.CloseElement();

            // An authenticated account with no condominiums gets only a warning. The create link
            // and Sair are still rendered below it.
            if (Sessao.Condominios.Count == 0)
            {
                builder.AddMarkupContent(45, "<div class=\"alert alert-warning\">\n            Esta conta ainda não tem acesso a nenhum condomínio. Crie o seu, ou fale com quem administra.\n        </div>");
            }
            else
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "list-group col-md-6");
                // Each pass has its own condominio variable, so each button's lambda calls
                // EscolherAsync with its own entry and not the last one in the list.
                foreach (var condominio in Sessao.Condominios)
                {
                    builder.OpenElement(48, "button");
                    builder.AddAttribute(49, "type", "button");
                    builder.AddAttribute(50, "class", "list-group-item list-group-item-action");
                    // All the choice buttons are disabled while any call is in flight, which keeps
                    // a second EscolherAsync from starting over the first.
                    builder.AddAttribute(51, "disabled", _ocupado);
                    builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EscolherAsync(condominio)));
                    builder.OpenElement(53, "strong");
                    builder.AddContent(54, condominio.Nome);
                    builder.CloseElement();
                    builder.AddMarkupContent(55, "\n                    ");
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "badge bg-secondary ms-2");
                    builder.AddContent(58, condominio.Papel);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.AddMarkupContent(59, "<div class=\"mt-3\"><a class=\"btn btn-outline-primary\" href=\"/condominios/novo\">Criar condomínio</a></div>");
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "class", "btn btn-link mt-3 px-0");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SairAsync));
            builder.AddContent(63, "Sair");
            builder.CloseElement();
        }

        // Shown in both branches, so a failure from the login form and a failure from choosing a
        // condominium appear in the same place.
        if (_erro != null)
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "alert alert-danger mt-3");
            builder.AddAttribute(66, "role", "alert");
            builder.AddContent(67, _erro);
            builder.CloseElement();
        }
    }

    protected override void OnParametersSet()
    {
        if (!string.IsNullOrWhiteSpace(Email) && string.IsNullOrEmpty(_credenciais.Email))
            _credenciais.Email = Email;
    }

    protected override async Task OnInitializedAsync()
    {
        // The && short-circuits, so an authenticated session never calls the API here. The
        // redirect happens only when the API answers true.
        if (!Sessao.Autenticado && await Api.PrimeiraContaDisponivelAsync())
            Navegacao.NavigateTo("/primeira-conta");
    }

    /// <summary>
    /// The handler runs through an EventCallback, so Blazor re-renders at the first await, showing
    /// the disabled "A entrar…" button, and again when the handler ends.
    /// </summary>
    private async Task EntrarAsync()
    {
        _erro = null;
        _ocupado = true;
        try
        {
            await Api.EntrarAsync(_credenciais.Email, _credenciais.Senha);
            // The count is read from the session after the API call. With exactly one condominium,
            // the user is sent on without having to click.
            if (Sessao.Condominios.Count == 1)
                await EscolherAsync(Sessao.Condominios[0]); // só há um condomínio: vai direto
        }
        catch (ErroDaApi ex)
        {
            _erro = ex.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    private async Task EscolherAsync(Contracts.Autenticacao.CondominioAcessivel condominio)
    {
        _erro = null;
        _ocupado = true;
        try
        {
            // Navigation happens only if this call returns normally. On ErroDaApi the page stays
            // here and shows the message.
            await Api.EscolherCondominioAsync(condominio.Id);
            // cada papel tem a sua página de entrada
            Navegacao.NavigateTo(Sessao.EAdministrador ? "/fracoes" : "/portal");
        }
        catch (ErroDaApi ex)
        {
            _erro = ex.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// Does not set _ocupado, so the other buttons stay enabled during sign-out.
    /// </summary>
    private async Task SairAsync()
    {
        _erro = null;
        try
        {
            await Api.SairAsync();
        }
        catch (ErroDaApi)
        {
            // o cookie pode já não existir — para a app é a mesma coisa: está fora
        }
        // Runs after success and after ErroDaApi alike. Any other exception propagates and skips
        // it.
        Sessao.Sair(); // a interface volta a fechar, e o /portal redireciona para aqui
    }
}
