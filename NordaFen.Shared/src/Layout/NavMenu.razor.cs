/*
 * Checks once whether optional backup and email services are registered, and redraws the menu
 * whenever the session signals a change, until disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Layout;

public partial class NavMenu : IDisposable
{
    [Inject] private IServiceProvider Servicos { get; set; } = default!;
    [Inject] private EstadoDeSessao Sessao { get; set; } = default!;

    private bool _temCopias;
    private bool _temEmail;

    protected override void OnInitialized()
    {
        // GetService returns null instead of throwing when a service is not registered.
        _temCopias = Servicos.GetService<ICopiasDeSeguranca>() is not null;
        _temEmail = Servicos.GetService<IConfiguracaoDoEmail>() is not null;

        // Redesenha o menu quando a sessão muda.
        Sessao.Mudou += AoMudarASessao;
    }

    public void Dispose() => Sessao.Mudou -= AoMudarASessao;

    /// <summary>
    /// InvokeAsync runs the redraw on the renderer's context, whatever thread raised the event.
    /// </summary>
    private void AoMudarASessao() => InvokeAsync(StateHasChanged);
}
