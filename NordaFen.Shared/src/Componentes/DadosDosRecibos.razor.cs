/*
 * Lets the user edit the email, administrator name, two message texts and signature image that go
 * on receipts. OnInitializedAsync fetches the configuration from the API, and MostrarAsync copies
 * it into a mutable model, the two origin texts and, when a signature exists, a data URL of its
 * bytes. Saving the form, uploading a signature and removing it all run through Executar. Executar
 * clears earlier messages, marks the component busy and turns an ErroDaApi into _erro. Each action
 * that succeeds hands the configuration the API returns back to MostrarAsync, so the screen shows
 * what the server answered rather than what was typed. BuildRenderTree draws the fields through
 * Formulario inside an EditForm, then the signature preview and the file input.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Contracts.Recibos;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Componentes;

// Cada texto tem a fotografia daquilo que copiou, e o "repor" aparece só depois de se ter escrito por cima.
public class DadosDosRecibos : ComponentBase
{
    /// <summary>
    /// Every read and write of the configuration and the signature goes through this client.
    /// </summary>
    [Inject] private ClienteDaApi Api { get; set; } = null!;

    /// <summary>
    /// Replaced by a new instance on each MostrarAsync call rather than mutated field by field, so
    /// after a save the form holds the server's values.
    /// </summary>
    private Modelo _modelo = new();
    private string? _assinatura;     // em data-url: a assinatura já guardada, para mostrar antes de trocar
    /// <summary>
    /// The origin texts to compare against. They are set only from the server's configuration and
    /// are never edited here.
    /// </summary>
    private string? _origemDePagamento;
    private string? _origemAoCondomino;
    /// <summary>
    /// True while an action in Executar is running. It disables the submit button, the remove
    /// button and the file input, so a second action cannot start mid-flight.
    /// </summary>
    private bool _ocupado;
    /// <summary>
    /// Set only after a successful action, and cleared when the next one starts, so the success
    /// banner belongs to the latest action.
    /// </summary>
    private bool _gravado;
    private string? _erro;

    // 300 KB, que é o tamanho máximo de uma assinatura para os recibos.
    private const long TamanhoMaximo = 300L * 1024;

    /// <summary>
    /// The sequence numbers passed to the builder are fixed per source position so Blazor can diff
    /// renders. Formulario restarts at 0 because it is a separate fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "mt-5 col-lg-8");
        builder.AddAttribute(2, "id", "dados-dos-recibos");
        builder.AddMarkupContent(3, "<h2 class=\"h5\">Nos recibos</h2>\n    ");
        builder.AddMarkupContent(4, "<p class=\"text-muted small\">\n        Saem no cabeçalho e no fundo de cada recibo. Tudo é opcional: o que ficar em branco não aparece.\n    </p>");

        // Shown both for a failed initial load and for any failed action.
        if (_erro is not null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "alert alert-danger");
            builder.AddAttribute(7, "role", "alert");
            builder.AddContent(8, _erro);
            builder.CloseElement();
        }

        if (_gravado)
        {
            builder.AddMarkupContent(9, "<div class=\"alert alert-success\" role=\"status\">Gravado. Os recibos emitidos daqui em diante já saem assim.</div>");
        }

        builder.OpenComponent<EditForm>(10);
        builder.AddComponentParameter(11, "Model", _modelo);
        // The callback only fires when the form validates. Modelo has no validation attributes, so
        // in practice every submit reaches GravarAsync.
        builder.AddComponentParameter(12, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, GravarAsync));
        builder.AddComponentParameter(13, "class", "row g-2");
        // The EditContext argument is ignored. The fields bind straight to _modelo instead.
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment<EditContext>)(_ => Formulario));
        builder.CloseComponent();

        builder.AddMarkupContent(15, "<h3 class=\"h6 mt-4\">Assinatura</h3>");
        // With no signature stored, only the hint paragraph and the file input are drawn, with no
        // preview and no remove button.
        if (_assinatura is not null)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "mb-2");
            builder.OpenElement(18, "img");
            builder.AddAttribute(19, "id", "assinatura");
            builder.AddAttribute(20, "src", _assinatura);
            builder.AddAttribute(21, "alt", "Assinatura");
            builder.AddAttribute(22, "style", "max-height: 70px");
            builder.AddAttribute(23, "class", "border p-1 bg-white");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "btn btn-sm btn-outline-danger");
            builder.AddAttribute(26, "disabled", _ocupado);
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoverAssinaturaAsync));
            builder.AddContent(28, "Tirar assinatura");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(29, "<p class=\"text-muted small\">\n            Sem assinatura, os recibos saem com o espaço em branco para assinar à mão.\n            Uma imagem PNG ou JPG, até 300 KB — de preferência com fundo branco ou transparente.\n        </p>");
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "mt-2");
        // Picking a file starts the upload right away; no separate button is needed.
        builder.OpenComponent<InputFile>(32);
        builder.AddComponentParameter(33, "id", "ficheiro-da-assinatura");
        builder.AddComponentParameter(34, "class", "form-control form-control-sm");
        builder.AddComponentParameter(35, "style", "max-width: 24rem");
        builder.AddComponentParameter(36, "accept", "image/png,image/jpeg");
        builder.AddComponentParameter(37, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, CarregarAssinaturaAsync));
        builder.AddComponentParameter(38, "disabled", _ocupado);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Each field is wired with Value, ValueChanged and ValueExpression by hand. The ValueChanged
    /// lambda writes into _modelo, and the expression lets the EditForm track the field.
    /// </summary>
    private void Formulario(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-md-6");
        builder.AddMarkupContent(2, "<label class=\"form-label\" for=\"email-do-condominio\">Email do condomínio</label>\n            ");
        builder.OpenComponent<InputText>(3);
        builder.AddComponentParameter(4, "id", "email-do-condominio");
        builder.AddComponentParameter(5, "class", "form-control");
        builder.AddComponentParameter(6, "Value", _modelo.Email);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _modelo.Email = valor));
        builder.AddComponentParameter(8, "ValueExpression", (Expression<Func<string?>>)(() => _modelo.Email));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-md-6");
        builder.AddMarkupContent(11, "<label class=\"form-label\" for=\"nome-do-administrador\">Nome do administrador</label>\n            ");
        builder.OpenComponent<InputText>(12);
        builder.AddComponentParameter(13, "id", "nome-do-administrador");
        builder.AddComponentParameter(14, "class", "form-control");
        builder.AddComponentParameter(15, "placeholder", "por baixo da assinatura");
        builder.AddComponentParameter(16, "Value", _modelo.NomeDoAdministrador);
        builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _modelo.NomeDoAdministrador = valor));
        builder.AddComponentParameter(18, "ValueExpression", (Expression<Func<string?>>)(() => _modelo.NomeDoAdministrador));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "col-md-6");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "d-flex justify-content-between");
        builder.AddMarkupContent(23, "<label class=\"form-label\" for=\"mensagem-de-pagamento\">Mensagem sobre o pagamento</label>");
        // The strings are compared with !=. If both are null there is no button. If the origin is
        // "A" and the user types "AB", the button appears, and clicking it restores "A", which
        // hides it again on the next render.
        if (_modelo.MensagemDePagamento != _origemDePagamento)
        {
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "btn btn-link btn-sm p-0 repor-pagamento");
            // Restoring only changes the model in the browser. The server keeps the edited text
            // until Gravar is pressed.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _modelo.MensagemDePagamento = _origemDePagamento));
            builder.AddContent(28, "repor o texto de origem");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenComponent<InputTextArea>(29);
        builder.AddComponentParameter(30, "id", "mensagem-de-pagamento");
        builder.AddComponentParameter(31, "class", "form-control");
        builder.AddComponentParameter(32, "rows", "5");
        builder.AddComponentParameter(33, "Value", _modelo.MensagemDePagamento);
        builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _modelo.MensagemDePagamento = valor));
        builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<string?>>)(() => _modelo.MensagemDePagamento));
        builder.CloseComponent();
        builder.AddMarkupContent(36, "<div class=\"form-text\">A caixa da esquerda do recibo.</div>");
        builder.CloseElement();

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "col-md-6");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "d-flex justify-content-between");
        builder.AddMarkupContent(41, "<label class=\"form-label\" for=\"mensagem-ao-condomino\">Mensagem ao condómino</label>");
        if (_modelo.MensagemAoCondomino != _origemAoCondomino)
        {
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "class", "btn btn-link btn-sm p-0 repor-condomino");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _modelo.MensagemAoCondomino = _origemAoCondomino));
            builder.AddContent(46, "repor o texto de origem");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenComponent<InputTextArea>(47);
        builder.AddComponentParameter(48, "id", "mensagem-ao-condomino");
        builder.AddComponentParameter(49, "class", "form-control");
        builder.AddComponentParameter(50, "rows", "5");
        builder.AddComponentParameter(51, "Value", _modelo.MensagemAoCondomino);
        builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _modelo.MensagemAoCondomino = valor));
        builder.AddComponentParameter(53, "ValueExpression", (Expression<Func<string?>>)(() => _modelo.MensagemAoCondomino));
        builder.CloseComponent();
        builder.AddMarkupContent(54, "<div class=\"form-text\">A caixa da direita. Os endereços (https://…) ficam clicáveis no PDF.</div>");
        builder.CloseElement();

        builder.AddMarkupContent(55, "<div class=\"col-12 form-text\">\n            Uma mensagem deixada em branco não aparece no recibo; a outra fica com a largura toda.\n        </div>\n        ");

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "col-12");
        builder.OpenElement(58, "button");
        builder.AddAttribute(59, "class", "btn btn-primary");
        builder.AddAttribute(60, "type", "submit");
        builder.AddAttribute(61, "disabled", _ocupado);
        builder.AddContent(62, "Gravar");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A failed load leaves an empty model and no signature, and the message appears at the top of
    /// the section.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            await MostrarAsync(await Api.ConfiguracaoDosRecibosAsync());
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
    }

    private async Task MostrarAsync(ConfiguracaoDosRecibos configuracao)
    {
        // The model and both origin texts are assigned before the signature request, so they stay
        // in place even if that second call throws.
        _modelo = new Modelo
        {
            Email = configuracao.Email,
            MensagemDePagamento = configuracao.MensagemDePagamento,
            MensagemAoCondomino = configuracao.MensagemAoCondomino,
            NomeDoAdministrador = configuracao.NomeDoAdministrador,
        };
        _origemDePagamento = configuracao.MensagemDePagamentoDeOrigem;
        _origemAoCondomino = configuracao.MensagemAoCondominoDeOrigem;
        // The image bytes are fetched in a second call only when the configuration says a
        // signature exists.
        _assinatura = configuracao.TemAssinatura
            ? ParaImagem(await Api.AssinaturaAsync())
            : null;
    }

    // O browser mostra a imagem do PNG ou do JPEG, e o que cabe num URL é o base64.
    private static string ParaImagem(byte[] imagem)
    {
        // An array whose first two bytes are 0x89 and 0x50 is labelled image/png. Everything else,
        // including arrays shorter than two bytes, is labelled image/jpeg.
        bool png = imagem is { Length: >= 2 } && imagem[0] == 0x89 && imagem[1] == 0x50;
        return $"data:{(png ? "image/png" : "image/jpeg")};base64,{Convert.ToBase64String(imagem)}";
    }

    /// <summary>
    /// The four fields are sent in the order Email, NomeDoAdministrador, MensagemDePagamento,
    /// MensagemAoCondomino. This differs from the model's declaration order, so the positional
    /// arguments must follow the request's constructor.
    /// </summary>
    private Task GravarAsync() => Executar(async () =>
    {
        await MostrarAsync(await Api.ConfigurarRecibosAsync(new PedidoDeConfiguracaoDosRecibos(
            _modelo.Email, _modelo.NomeDoAdministrador, _modelo.MensagemDePagamento, _modelo.MensagemAoCondomino)));
        _gravado = true;
    });

    // O limite corta-se na entrada — mais do que 300 KB nem se lê.
    private Task CarregarAssinaturaAsync(InputFileChangeEventArgs e) => Executar(async () =>
    {
        IBrowserFile ficheiro = e.File;
        // The check uses the content type reported for the file, not the bytes themselves.
        // Throwing ErroDaApi here routes the message through the same handling in Executar as a
        // server error.
        if (ficheiro.ContentType is not "image/png" and not "image/jpeg")
        {
            throw new ErroDaApi("A assinatura tem de ser uma imagem PNG ou JPG.");
        }
        // The limit is 300 × 1024 = 307,200 bytes. A 400,000-byte file is rejected with "390 KB"
        // because the division truncates: 400000 / 1024 = 390.6.
        if (ficheiro.Size > TamanhoMaximo)
        {
            throw new ErroDaApi($"A imagem tem {ficheiro.Size / 1024} KB; o máximo é {TamanhoMaximo / 1024} KB.");
        }
        using MemoryStream memoria = new();
        // The same limit is passed as the stream's maximum, so the read is bounded as well as
        // pre-checked.
        await ficheiro.OpenReadStream(TamanhoMaximo).CopyToAsync(memoria);
        // The reported content type is sent along with the bytes. The refreshed configuration then
        // triggers the fetch of the stored image for the preview.
        await MostrarAsync(await Api.GuardarAssinaturaAsync(memoria.ToArray(), ficheiro.ContentType));
        _gravado = true;
    });

    /// <summary>
    /// Removal depends on the configuration the API returns. When it reports no signature,
    /// MostrarAsync sets _assinatura to null and the preview disappears.
    /// </summary>
    private Task RemoverAssinaturaAsync() => Executar(async () =>
    {
        await MostrarAsync(await Api.RemoverAssinaturaAsync());
        _gravado = true;
    });

    /// <summary>
    /// Because the handlers are EventCallbacks, the component re-renders after the synchronous part
    /// and again when the task ends. This lets the busy state and then the result show up.
    /// </summary>
    private async Task Executar(Func<Task> accao)
    {
        _erro = null;
        // Clearing both flags first means a banner from a previous action never sits beside the
        // new action's outcome.
        _gravado = false;
        _ocupado = true;
        try
        {
            // Only ErroDaApi is caught. Any other exception propagates, but the finally still
            // clears _ocupado.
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

    // Uma classe própria: o modelo do [EditForm] é mutável do princípio ao fim, e o registo imutável (e os
    // [init] da API) não são o que um formulário liga.
    private sealed class Modelo
    {
        /// <summary>
        /// Every property is nullable. A field left blank stays null or empty and is sent as is;
        /// per the hint text, it then does not appear on the receipt.
        /// </summary>
        public string? Email { get; set; }
        public string? MensagemDePagamento { get; set; }
        public string? MensagemAoCondomino { get; set; }
        public string? NomeDoAdministrador { get; set; }
    }
}
