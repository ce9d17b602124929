/*
 * Shows the state of the installed program's backups and lets the user make a backup, pick a
 * backup file and restore it, all through an optional ICopiasDeSeguranca service.
 * OnInitializedAsync looks up that service and loads its state, and BuildRenderTree draws one of
 * four views: service missing, not signed in, loading, or the full page. Each button goes through
 * Executar, which clears the old message and error, sets a busy flag that disables most buttons
 * while the call runs, and turns InvalidOperationException into an on-page error. Picking a
 * backup, whether from a file chooser or from the saved-backups table, only fills _aRepor; the
 * restore itself runs only when the user confirms.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>Página das cópias de segurança dos ficheiros do programa instalado.</summary>
[Route("/copias-de-seguranca")]
public class CopiasDeSeguranca : ComponentBase
{
    /// <summary>
    /// The session is read only to check whether the user is signed in; it does not change which
    /// service calls are made.
    /// </summary>
    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;
    /// <summary>
    /// The provider is injected instead of ICopiasDeSeguranca itself, so the page still works when
    /// that service is not registered.
    /// </summary>
    [Inject] private IServiceProvider Servicos { get; set; } = null!;

    /// <summary>
    /// Stays null when no ICopiasDeSeguranca is registered. The page then shows only the notice
    /// about the installable version, and no action button is rendered.
    /// </summary>
    private ICopiasDeSeguranca? _copias;
    /// <summary>
    /// Null until EstadoAsync returns, which shows "A ler…". FazerAsync reloads it after each
    /// backup so the last-backup date and the saved list stay current.
    /// </summary>
    private EstadoDasCopias? _estado;
    /// <summary>
    /// The backup chosen for restoring. When it is not null, the "Escolher ficheiro…" button gives
    /// way to the confirmation box, and only Cancelar sets it back to null.
    /// </summary>
    private ConteudoDaCopia? _aRepor;
    /// <summary>
    /// True while an action is running. Blazor re-renders at the action's first await, so the
    /// buttons bound to this flag are disabled until the action ends.
    /// </summary>
    private bool _ocupado;
    /// <summary>
    /// Success text, set only by FazerAsync when the service returns a path. Executar clears it at
    /// the start of every action.
    /// </summary>
    private string? _mensagem;
    private string? _erro;

    /// <summary>
    /// Each fixed sequence number marks one position in this method, which lets Blazor diff
    /// renders. Numbers inside the loop repeat on every row, as they should.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddMarkupContent(2, "Cópias de segurança")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Cópias de segurança</h1>");

        // The service check comes before the sign-in check, so a build without backups shows the
        // same notice whether or not anyone is signed in.
        if (_copias is null)
        {
            builder.AddMarkupContent(5, "<div class=\"alert alert-info\">As cópias de segurança só existem na versão para instalar no computador.</div>");
        }
        else if (!Sessao.Autenticado)
        {
            builder.AddMarkupContent(6, "<div class=\"alert alert-warning\">Entre primeiro.</div>");
        }
        else if (_estado is null)
        {
            builder.AddMarkupContent(7, "<p class=\"text-muted\"><em>A ler…</em></p>");
        }
        else
        {
            builder.AddMarkupContent(8, "<p>\n        Os seus dados estão só neste computador. Faça uma cópia de vez em quando para uma pen, um disco externo\n        ou uma pasta que vá para a nuvem: é ela que os salva se o computador avariar ou se perder.\n    </p>");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "mb-4");
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "id", "ultima-copia");
            builder.AddAttribute(13, "class", "mb-2");
            // A null value means no manual backup has been recorded. The pattern match also
            // unwraps the nullable DateTime for formatting.
            if (_estado.UltimaCopiaAMao is DateTime ultima)
            {
                builder.AddMarkupContent(14, "Última cópia: ");
                builder.OpenElement(15, "strong");
                builder.AddContent(16, ultima.ToString("dd/MM/yyyy HH:mm"));
                builder.CloseElement();
                builder.AddContent(17, ".");
            }
            else
            {
                builder.AddMarkupContent(18, "Ainda não fez nenhuma cópia.");
            }
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n        ");
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "class", "btn btn-primary fazer");
            // For a bool attribute value, Blazor writes "disabled" when true and leaves it out
            // when false.
            builder.AddAttribute(22, "disabled", _ocupado);
            // Creating the callback with this as receiver makes the component re-render when
            // FazerAsync finishes, so the new state and message appear.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FazerAsync));
            builder.AddMarkupContent(24, "Fazer cópia de segurança");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(25, "<h2 class=\"h5\">Repor uma cópia</h2>\n    ");
            builder.AddMarkupContent(26, "<p class=\"text-muted small\">\n        Os dados de agora são substituídos pelos da cópia; antes disso fica guardada uma cópia deles, por precaução.\n        A aplicação fecha e volta a abrir.\n    </p>");

            if (_aRepor is null)
            {
                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "class", "btn btn-outline-secondary escolher");
                builder.AddAttribute(29, "disabled", _ocupado);
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EscolherAsync));
                builder.AddMarkupContent(31, "Escolher ficheiro…");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "alert alert-warning");
                builder.AddAttribute(34, "id", "confirmar-reposicao");

                builder.OpenElement(35, "p");
                builder.AddAttribute(36, "class", "mb-2");
                builder.AddContent(37, "Repor ");
                builder.OpenElement(38, "strong");
                // Only the file name is shown, not the folder. For example, a path ending in
                // "copia.zip" is shown as "copia.zip".
                builder.AddContent(39, Path.GetFileName(_aRepor.Caminho));
                builder.CloseElement();
                builder.AddContent(40, "?");
                builder.CloseElement();
                builder.AddMarkupContent(41, "\n            ");

                builder.OpenElement(42, "p");
                builder.AddAttribute(43, "class", "mb-2");
                if (_aRepor.Condominios.Count == 0)
                {
                    builder.AddMarkupContent(44, "A cópia não tem nenhum condomínio.");
                }
                else
                {
                    builder.AddContent(45, "Tem ");
                    // For example, a backup with condominiums "A" and "B" reads "Tem 2
                    // condomínio(s): A, B.".
                    builder.AddContent(46, _aRepor.Condominios.Count);
                    builder.AddMarkupContent(47, " condomínio(s): ");
                    builder.AddContent(48, string.Join(", ", _aRepor.Condominios));
                    builder.AddContent(49, ".");
                }
                builder.CloseElement();
                builder.AddMarkupContent(50, "\n            ");

                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "class", "btn btn-danger btn-sm repor");
                builder.AddAttribute(53, "disabled", _ocupado);
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReporAsync));
                builder.AddContent(55, "Repor e reabrir");
                builder.CloseElement();
                builder.AddMarkupContent(56, "\n            ");

                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "class", "btn btn-link btn-sm");
                // This button ignores _ocupado and is never disabled. It only drops the chosen
                // backup and calls no service.
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _aRepor = null; }));
                builder.AddContent(60, "Cancelar");
                builder.CloseElement();

                builder.CloseElement();
            }

            // When the list is empty, the heading, the explanation and the table are all left out.
            if (_estado.Guardadas.Count > 0)
            {
                builder.AddMarkupContent(61, "<h3 class=\"h6 mt-4\">Guardadas neste computador</h3>\n        ");
                builder.AddMarkupContent(62, "<p class=\"text-muted small\">\n            Automáticas: uma por dia, e antes de cada actualização ou reposição. Servem para voltar atrás num engano,\n            mas não substituem a cópia para fora do computador.\n        </p>\n        ");
                builder.OpenElement(63, "table");
                builder.AddAttribute(64, "class", "table table-sm align-middle guardadas");
                builder.OpenElement(65, "tbody");
                foreach (var copia in _estado.Guardadas)
                {
                    builder.OpenElement(66, "tr");

                    builder.OpenElement(67, "td");
                    builder.AddContent(68, copia.Data.ToString("dd/MM/yyyy HH:mm"));
                    builder.CloseElement();
                    builder.AddMarkupContent(69, "\n                        ");

                    builder.OpenElement(70, "td");
                    builder.AddAttribute(71, "class", "text-muted small");
                    builder.AddContent(72, Descricao(copia.Nome));
                    builder.CloseElement();
                    builder.AddMarkupContent(73, "\n                        ");

                    builder.OpenElement(74, "td");
                    builder.AddAttribute(75, "class", "text-end");
                    builder.OpenElement(76, "button");
                    builder.AddAttribute(77, "class", "btn btn-link btn-sm py-0");
                    builder.AddAttribute(78, "disabled", _ocupado);
                    // The foreach variable is a new one on each iteration, so each row's lambda
                    // keeps its own backup's path.
                    builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VerAsync(copia.Caminho)));
                    builder.AddContent(80, "repor");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // The message and the error are drawn after every branch, so they appear below whichever
        // view is active.
        if (_mensagem is not null)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "alert alert-success mt-3");
            builder.AddAttribute(83, "role", "status");
            builder.AddAttribute(84, "id", "copia-feita");
            builder.AddContent(85, _mensagem);
            builder.CloseElement();
        }

        if (_erro is not null)
        {
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "alert alert-danger mt-3");
            builder.AddAttribute(88, "role", "alert");
            builder.AddContent(89, _erro);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The service is looked up before the first await. The first render can therefore already tell
    /// "no service" apart from "loading", and GetService returns null instead of throwing when the
    /// service is missing.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _copias = Servicos.GetService<ICopiasDeSeguranca>();
        if (_copias is not null)
            _estado = await _copias.EstadoAsync();
    }

    /// <summary>Explica de onde vem a cópia, pelo nome do ficheiro.</summary>
    private static string Descricao(string nome) => nome switch
    {
        _ when nome.StartsWith("automatica-") => "automática",
        _ when nome.StartsWith("antes-da-") => "antes de actualizar",
        _ when nome.StartsWith("antes-de-repor-") => "antes de repor",
        _ => ""
    };

    /// <summary>
    /// Makes a backup, reports where it was written when the service returns a path, and then
    /// reloads the state. The reload runs even when the path is null.
    /// </summary>
    private Task FazerAsync() => Executar(async () =>
    {
        var caminho = await _copias!.FazerAsync();
        if (caminho is not null)
            _mensagem = $"Cópia gravada em {caminho}.";
        _estado = await _copias.EstadoAsync();
    });

    /// <summary>
    /// Opens the service's file chooser. A null path leaves _aRepor as it was, so nothing changes
    /// on screen.
    /// </summary>
    private Task EscolherAsync() => Executar(async () =>
    {
        var caminho = await _copias!.EscolherAsync();
        if (caminho is not null)
            _aRepor = await _copias.VerAsync(caminho);
    });

    /// <summary>
    /// Used by the "repor" links in the table. It loads that backup's contents into _aRepor, which
    /// shows the same confirmation box as a chosen file.
    /// </summary>
    private Task VerAsync(string caminho) => Executar(async () => _aRepor = await _copias!.VerAsync(caminho));

    /// <summary>
    /// The confirmation box with this button is only rendered while _aRepor is set, which is why it
    /// is read with "!". This page does not clear _aRepor after the restore or show any message
    /// about it.
    /// </summary>
    private Task ReporAsync() => Executar(() => _copias!.ReporAsync(_aRepor!.Caminho));

    /// <summary>
    /// Shared wrapper for every action. It resets the old feedback, marks the page busy, runs the
    /// action, and always clears the busy flag in finally, even if the action throws.
    /// </summary>
    private async Task Executar(Func<Task> accao)
    {
        _erro = null;
        _mensagem = null;
        _ocupado = true;
        try
        {
            await accao();
        }
        catch (InvalidOperationException exc)
        {
            // Only InvalidOperationException is caught and shown. Its message is displayed as
            // written, and exceptions of other types pass on to the caller.
            _erro = exc.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }
}
