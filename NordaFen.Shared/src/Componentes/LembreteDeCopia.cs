using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Componentes;

/// <summary>
/// O aviso de cópia de segurança: aparece quando não há cópia de segurança
/// há pelo menos <see cref="DiasAteLembrar"/> dias, ou quando ainda não se
/// fez nenhuma.
/// <para>
/// Mostra um botão "Fazer agora", que leva à página das cópias de segurança,
/// e outro "Mais tarde"; ambos o dispensam até que se abra a aplicação de
/// novo. Só aparece com a sessão autenticada.
/// </para>
/// </summary>
public class LembreteDeCopia : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
{
    /// <summary>
    /// Quantos dias sem cópia basta para lembrar.
    /// </summary>
    public const int DiasAteLembrar = 30;

    [Microsoft.AspNetCore.Components.Inject]
    private EstadoDeSessao Sessao { get; set; } = default!;

    [Microsoft.AspNetCore.Components.Inject]
    private System.IServiceProvider Servicos { get; set; } = default!;

    private int? _dias;
    private bool _dispensado;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // _dias: positivo (dias decorridos) ou -1 (ainda não há copia);
        // null quando não é para mostrar.
        if (_dias is { } dias && !_dispensado && Sessao.Autenticado)
        {
            // The sequence numbers are fixed literals so the renderer can match elements between
            // renders. Each one must stay unique and in source order, even across the two message
            // branches.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "alert alert-warning d-flex flex-wrap align-items-center gap-2 lembrete-de-copia");
            __builder.AddAttribute(2, "role", "status");

            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "me-auto");
            if (dias < 0)
            {
                __builder.AddMarkupContent(5, "Ainda não fez nenhuma cópia de segurança dos seus dados.");
            }
            else
            {
                __builder.AddMarkupContent(6, "Não faz uma cópia de segurança há ");
                __builder.AddContent(7, dias);
                __builder.AddContent(8, " dias.");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\n        ");

            __builder.OpenElement(10, "a");
            __builder.AddAttribute(11, "class", "btn btn-sm btn-warning");
            __builder.AddAttribute(12, "href", "/copias-de-seguranca");
            // The link still navigates. Setting _dispensado only hides the banner for as long as
            // this component instance lives.
            __builder.AddAttribute<MouseEventArgs>(13, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _dispensado = true; }));
            __builder.AddContent(14, "Fazer agora");
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\n        ");

            __builder.OpenElement(16, "button");
            __builder.AddAttribute(17, "class", "btn btn-sm btn-link");
            __builder.AddAttribute<MouseEventArgs>(18, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _dispensado = true; }));
            __builder.AddContent(19, "Mais tarde");
            __builder.CloseElement();

            __builder.CloseElement();
        }
    }

    /// <inheritdoc />
    protected override async System.Threading.Tasks.Task OnInitializedAsync()
    {
        // Quando não há onde as ler, não aparece nada.
        if (Servicos.GetService<ICopiasDeSeguranca>() is not { } copias)
        {
            // Without the service there is no subscription and _dias stays null.
            return;
        }

        // This subscribes before the await, so a sign-in or sign-out during loading still redraws
        // the banner. Dispose removes the handler even when this line never ran, and removing a
        // handler that was never added does nothing.
        Sessao.Mudou += AoMudarASessao;

        EstadoDasCopias estado = await copias.EstadoAsync();
        // Without data the banner stays hidden, even when no backup exists.
        if (!estado.TemDados)
        {
            return;     // Lembrar uma cópia antes de haver alguma
                        // coisa para copiar seria ruído.
        }

        // Days are counted from local time, DateTime.Now.
        int? dias = estado.DiasSemCopia(System.DateTime.Now);

        // Sem nenhuma cópia feita, lembra-se sempre.
        if (dias is null)
        {
            // -1 marks "no backup yet". The render reads any negative value as that message
            // instead of a day count.
            _dias = -1;
        }
        else if (dias >= DiasAteLembrar)
        {
            // Below DiasAteLembrar, _dias stays null and nothing shows. For example, 29 days hides
            // the banner and 30 shows it.
            _dias = dias;
        }
    }

    /// <summary>
    /// Volta a desenhar o aviso quando a sessão publica uma mudança, para que
    /// apareça ou desapareça com a autenticação.
    /// </summary>
    private void AoMudarASessao() => _ = InvokeAsync(StateHasChanged);

    /// <inheritdoc />
    public void Dispose() => Sessao.Mudou -= AoMudarASessao;
}
