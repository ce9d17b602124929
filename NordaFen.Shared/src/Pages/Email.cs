/*
 * Blazor page at /email where a signed-in user edits, tests, saves or removes the SMTP account
 * used to send receipts by email. On start it asks the service provider for IConfiguracaoDoEmail.
 * If no implementation is registered, the page shows only a notice. Otherwise CarregarAsync copies
 * the stored settings into a private form model, and each button hands a request built from that
 * model to the service. Every action runs through Executar, which clears the old messages,
 * disables the buttons while the call runs, and turns an InvalidOperationException into the red
 * error text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

[Route("/email")]
public class Email : ComponentBase
{
    /// <summary>
    /// Mutable model bound two-way to the inputs; it is only read when Pedido builds a request, so
    /// edits have no effect until a button is pressed.
    /// </summary>
    private sealed class Formulario
    {
        /// <summary>
        /// Starting values are overwritten by CarregarAsync as soon as the configuration service
        /// exists, so they only show when that service is missing, and in that case the form is not
        /// shown.
        /// </summary>
        public string Servidor { get; set; } = "smtp.gmail.com";
        public int Porta { get; set; } = 587;
        public string Conta { get; set; } = "";
        /// <summary>
        /// Stays null after loading, so a stored password is never sent back to the browser; null
        /// or blank here means no password is included in the request.
        /// </summary>
        public string? Senha { get; set; }
        public bool EnviarAosCondominos { get; set; }
    }

    /// <summary>
    /// Created once and reused for the page's lifetime; CarregarAsync overwrites its fields instead
    /// of replacing it, so the EditForm keeps the same model.
    /// </summary>
    private readonly Formulario _formulario = new();
    /// <summary>
    /// Null means the host registered no email configuration; BuildRenderTree then shows the info
    /// notice, and the action methods, which dereference it with !, are never reachable.
    /// </summary>
    private IConfiguracaoDoEmail? _email;
    /// <summary>
    /// Copied from the stored configuration so the password field can tell the user a password
    /// already exists without revealing it.
    /// </summary>
    private bool _temSenha;
    /// <summary>
    /// True only when the stored account is not blank; gates the "forget this account" button.
    /// </summary>
    private bool _configurada;
    /// <summary>
    /// Set for the duration of an action and bound to every button's disabled attribute, so a
    /// second click cannot start an overlapping call.
    /// </summary>
    private bool _ocupado;
    /// <summary>
    /// At most one of these is set after an action, because Executar clears both before running.
    /// </summary>
    private string? _mensagem;
    private string? _erro;

    /// <summary>
    /// Renders one of three states: no email service, not signed in, or the form. The success and
    /// error alerts sit outside that choice and render in any of the three.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddContent(2, "Email");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n\n");
        __builder.AddMarkupContent(4, "<h1>Email</h1>");
        // The service check comes before the session check, so an unsigned user on a host without
        // the service sees the installation notice, not the sign-in warning.
        if (_email == null)
        {
            __builder.AddMarkupContent(5, "<div class=\"alert alert-info\">A conta de email configura-se aqui só na versão para instalar no computador.</div>");
        }
        else if (!Sessao.Autenticado)
        {
            __builder.AddMarkupContent(6, "<div class=\"alert alert-warning\">Entre primeiro.</div>");
        }
        else
        {
            __builder.AddMarkupContent(7, "<p>\n        A conta com que a aplicação envia os recibos por email. Com o Gmail, use uma\n        <strong>palavra-passe de aplicação</strong> e não a da conta: em Conta Google &gt; Segurança, ligue a\n        verificação em dois passos e crie uma em \"Palavras-passe de aplicações\".\n    </p>");
            __builder.OpenComponent<EditForm>(8);
            __builder.AddComponentParameter(9, "Model", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(_formulario));
            // Submitting the form (the Gravar button is type submit) saves through GravarAsync;
            // the form contains no validator component, so nothing blocks the submit besides the
            // disabled button.
            __builder.AddComponentParameter(10, "OnValidSubmit", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<EditContext>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EditContext>(this, GravarAsync)));
            __builder.AddComponentParameter(11, "class", "col-lg-7");
            __builder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)((context) => __builder2 =>
            {
                __builder2.OpenElement(13, "div");
                __builder2.AddAttribute(14, "class", "row g-3 mb-3");
                __builder2.OpenElement(15, "div");
                __builder2.AddAttribute(16, "class", "col-sm-8");
                __builder2.AddMarkupContent(17, "<label class=\"form-label\" for=\"servidor\">Servidor</label>\n                ");
                __builder2.OpenComponent<InputText>(18);
                __builder2.AddComponentParameter(19, "id", "servidor");
                __builder2.AddComponentParameter(20, "class", "form-control");
                __builder2.AddComponentParameter(21, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_formulario.Servidor));
                __builder2.AddComponentParameter(22, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _formulario.Servidor = __value, _formulario.Servidor))));
                __builder2.AddComponentParameter(23, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<string>>>((() => _formulario.Servidor)));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(24, "\n            ");
                __builder2.OpenElement(25, "div");
                __builder2.AddAttribute(26, "class", "col-sm-4");
                __builder2.AddMarkupContent(27, "<label class=\"form-label\" for=\"porta\">Porta</label>\n                ");
                __builder2.OpenComponent<InputNumber<int>>(28);
                __builder2.AddComponentParameter(29, "id", "porta");
                __builder2.AddComponentParameter(30, "class", "form-control");
                __builder2.AddComponentParameter(31, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(_formulario.Porta));
                __builder2.AddComponentParameter(32, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _formulario.Porta = __value, _formulario.Porta))));
                __builder2.AddComponentParameter(33, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<int>>>((() => _formulario.Porta)));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(34, "\n        ");
                __builder2.OpenElement(35, "div");
                __builder2.AddAttribute(36, "class", "mb-3");
                __builder2.AddMarkupContent(37, "<label class=\"form-label\" for=\"conta\">Conta que envia</label>\n            ");
                __builder2.OpenComponent<InputText>(38);
                __builder2.AddComponentParameter(39, "id", "conta");
                __builder2.AddComponentParameter(40, "type", "email");
                __builder2.AddComponentParameter(41, "class", "form-control");
                __builder2.AddComponentParameter(42, "autocomplete", "off");
                __builder2.AddComponentParameter(43, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_formulario.Conta));
                __builder2.AddComponentParameter(44, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _formulario.Conta = __value, _formulario.Conta))));
                __builder2.AddComponentParameter(45, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<string>>>((() => _formulario.Conta)));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(46, "\n        ");
                __builder2.OpenElement(47, "div");
                __builder2.AddAttribute(48, "class", "mb-3");
                __builder2.AddMarkupContent(49, "<label class=\"form-label\" for=\"senha\">Palavra-passe de aplicação</label>\n            ");
                __builder2.OpenComponent<InputText>(50);
                __builder2.AddComponentParameter(51, "id", "senha");
                __builder2.AddComponentParameter(52, "type", "password");
                __builder2.AddComponentParameter(53, "class", "form-control");
                __builder2.AddComponentParameter(54, "autocomplete", "new-password");
                // The hint only appears when a password is already stored; leaving the field empty
                // then sends no password in the request.
                __builder2.AddComponentParameter(55, "placeholder", _temSenha ? "gravada — deixe em branco para a manter" : "");
                __builder2.AddComponentParameter(56, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(_formulario.Senha));
                __builder2.AddComponentParameter(57, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _formulario.Senha = __value, _formulario.Senha))));
                __builder2.AddComponentParameter(58, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<string?>>>((() => _formulario.Senha)));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(59, "\n        ");
                __builder2.OpenElement(60, "div");
                __builder2.AddAttribute(61, "class", "form-check mb-1");
                __builder2.OpenComponent<InputCheckbox>(62);
                __builder2.AddComponentParameter(63, "id", "enviar-aos-condominos");
                __builder2.AddComponentParameter(64, "class", "form-check-input");
                __builder2.AddComponentParameter(65, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_formulario.EnviarAosCondominos));
                __builder2.AddComponentParameter(66, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _formulario.EnviarAosCondominos = __value, _formulario.EnviarAosCondominos))));
                __builder2.AddComponentParameter(67, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<bool>>>((() => _formulario.EnviarAosCondominos)));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(68, "\n            ");
                __builder2.AddMarkupContent(69, "<label class=\"form-check-label\" for=\"enviar-aos-condominos\">Enviar mesmo aos condóminos</label>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(70, "\n        ");
                // Explains the checkbox: when it is off, mail is meant to go to the sending
                // account itself, with the real recipient written in the text. The page only
                // passes the flag on.
                __builder2.AddMarkupContent(71, "<p class=\"form-text mb-3\">\n            Desligado, todos os emails vão para a própria conta, com o destinatário verdadeiro escrito no texto:\n            dá para ver como ficam antes de os condóminos os receberem.\n        </p>\n\n        ");
                __builder2.OpenElement(72, "div");
                __builder2.AddAttribute(73, "class", "d-flex flex-wrap gap-2");
                __builder2.OpenElement(74, "button");
                __builder2.AddAttribute(75, "type", "submit");
                __builder2.AddAttribute(76, "class", "btn btn-primary gravar");
                __builder2.AddAttribute(77, "disabled", _ocupado);
                __builder2.AddContent(78, "Gravar");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(79, "\n            ");
                __builder2.OpenElement(80, "button");
                __builder2.AddAttribute(81, "type", "button");
                __builder2.AddAttribute(82, "class", "btn btn-outline-secondary ensaiar");
                __builder2.AddAttribute(83, "disabled", _ocupado);
                // type button keeps this click from submitting the form, so a test never triggers
                // a save.
                __builder2.AddAttribute(84, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, EnsaiarAsync));
                __builder2.AddMarkupContent(85, "\n                Enviar email de ensaio\n            ");
                __builder2.CloseElement();
                // Depends on the last loaded state, not the current input, so typing an account
                // does not make the button appear until a save and reload.
                if (_configurada)
                {
                    __builder2.OpenElement(86, "button");
                    __builder2.AddAttribute(87, "type", "button");
                    __builder2.AddAttribute(88, "class", "btn btn-link text-danger apagar");
                    __builder2.AddAttribute(89, "disabled", _ocupado);
                    __builder2.AddAttribute(90, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, ApagarAsync));
                    __builder2.AddMarkupContent(91, "\n                    Esquecer esta conta\n                ");
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
        // Shown below the form and kept across re-renders until the next action clears it.
        if (_mensagem != null)
        {
            __builder.OpenElement(92, "div");
            __builder.AddAttribute(93, "class", "alert alert-success mt-3");
            __builder.AddAttribute(94, "role", "status");
            __builder.AddAttribute(95, "id", "email-mensagem");
            __builder.AddContent(96, _mensagem);
            __builder.CloseElement();
        }
        if (_erro != null)
        {
            __builder.OpenElement(97, "div");
            __builder.AddAttribute(98, "class", "alert alert-danger mt-3");
            __builder.AddAttribute(99, "role", "alert");
            __builder.AddContent(100, _erro);
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// GetService returns null when nothing is registered, unlike an [Inject] property, which would
    /// fail. This lets the page load in builds without email support.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _email = Servicos.GetService<IConfiguracaoDoEmail>();
        if (_email is not null)
        {
            await CarregarAsync();
        }
    }

    /// <summary>
    /// Called at start and again after saving or deleting, so _temSenha and _configurada reflect
    /// what is stored rather than what was typed. Any unsaved edits in the form are discarded.
    /// </summary>
    private async Task CarregarAsync()
    {
        var configuracao = await _email!.LerAsync();
        _formulario.Servidor = configuracao.Servidor;
        _formulario.Porta = configuracao.Porta;
        // A missing account becomes an empty string because the input binding and Pedido's Trim
        // expect a non-null value.
        _formulario.Conta = configuracao.Conta ?? "";
        _formulario.Senha = null;
        _formulario.EnviarAosCondominos = configuracao.EnviarAosCondominos;
        _temSenha = configuracao.TemSenha;
        // Blank or whitespace-only accounts count as unconfigured, e.g. "  " gives false.
        _configurada = !string.IsNullOrWhiteSpace(configuracao.Conta);
    }

    /// <summary>
    /// Builds the request from trimmed values. The password drops every space, e.g. "abcd efgh ijkl
    /// mnop" becomes "abcdefghijklmnop", and a blank or whitespace-only password becomes null.
    /// Other fields are sent as typed, apart from trimming.
    /// </summary>
    private PedidoDeConfiguracaoDoEmail Pedido() =>
        new(_formulario.Servidor.Trim(), _formulario.Porta, _formulario.Conta.Trim(),
            string.IsNullOrWhiteSpace(_formulario.Senha) ? null : _formulario.Senha.Replace(" ", ""),
            _formulario.EnviarAosCondominos);

    /// <summary>
    /// Sends a test message using the current, unsaved form values; the success text only appears
    /// if the service call returns without throwing.
    /// </summary>
    private Task EnsaiarAsync() => Executar(async () =>
    {
        await _email!.EnsaiarAsync(Pedido());
        // Names the trimmed account as the recipient, matching what Pedido sent.
        _mensagem = $"Email de ensaio enviado para {_formulario.Conta.Trim()}. Se chegou, pode gravar.";
    });

    /// <summary>
    /// Saves, then reloads before composing the message, so the text reflects the stored checkbox
    /// and account rather than the typed ones.
    /// </summary>
    private Task GravarAsync() => Executar(async () =>
    {
        await _email!.GravarAsync(Pedido());
        // If the reload throws InvalidOperationException, the save has already happened but the
        // error text replaces the success message.
        await CarregarAsync();
        _mensagem = _formulario.EnviarAosCondominos
            ? "Gravado. Os recibos passam a seguir para os condóminos."
            : $"Gravado. Os emails vão todos para {_formulario.Conta}, até ligar \"Enviar mesmo aos condóminos\".";
    });

    /// <summary>
    /// Removes the stored account and reloads, which clears _configurada and hides this button
    /// again.
    /// </summary>
    private Task ApagarAsync() => Executar(async () =>
    {
        await _email!.ApagarAsync();
        await CarregarAsync();
        _mensagem = "Conta esquecida: deixa de se enviar email.";
    });

    /// <summary>
    /// Shared wrapper for the three actions. Only InvalidOperationException is shown to the user;
    /// any other exception escapes, and _ocupado is still reset in finally. The event callback
    /// re-renders the page after the action completes, so the busy state and the message show
    /// without a manual StateHasChanged.
    /// </summary>
    private async Task Executar(Func<Task> accao)
    {
        _erro = null;
        _mensagem = null;
        // Set before the first await so the render after the call yields shows the buttons
        // disabled.
        _ocupado = true;
        try
        {
            await accao();
        }
        catch (InvalidOperationException ex)
        {
            _erro = ex.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// Checked only when the email service exists, to decide between the sign-in warning and the
    /// form.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    private EstadoDeSessao Sessao { get; set; } = null!;

    /// <summary>
    /// Used only to look up the optional email service at start.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    private IServiceProvider Servicos { get; set; } = null!;
}
