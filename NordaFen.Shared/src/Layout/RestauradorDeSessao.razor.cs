using Microsoft.AspNetCore.Components;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Layout;

// A sessão em memória morre a cada f5; é a cópia guardada no armazém que a devolve à sessão.
public partial class RestauradorDeSessao : ComponentBase, IDisposable
{
    [Inject] private IArmazemDeSessao Armazem { get; set; } = null!;
    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    // Enquanto se restaura, não se volta a guardar a cópia que se acabou de ler.
    private bool _aRestaurar;

    protected override void OnInitialized()
    {
        Sessao.Mudou += Guardar;
    }

    public void Dispose() => Sessao.Mudou -= Guardar;

    protected override async Task OnAfterRenderAsync(bool primeiraVez)
    {
        // Restore runs once per session, after the first render, when browser storage can be
        // reached.
        if (!primeiraVez || Sessao.Restaurada) return;

        _aRestaurar = true;
        try
        {
            var guardada = await Armazem.LerAsync();
            // Uma cópia que a sessão não aceite é apagada do armazenamento.
            if (guardada is not null && !Sessao.Importar(guardada, DateTimeOffset.UtcNow))
                await Armazem.LimparAsync();
        }
        catch (Exception excepcao) when (excepcao is not OperationCanceledException)
        {
            // Sem armazenamento acessível, a sessão começa vazia.
        }
        finally
        {
            // Marked restored even on failure, otherwise the layout would show "restoring"
            // forever.
            Sessao.MarcarRestaurada();
            _aRestaurar = false;
            StateHasChanged();
        }
    }

    private void Guardar()
    {
        // Changes raised by Importar during restore, or before restore finishes, would overwrite
        // the stored copy.
        if (_aRestaurar || !Sessao.Restaurada) return;
        // Fire-and-forget: the event handler is synchronous, and GuardarAsync swallows its own
        // failures.
        _ = GuardarAsync();
    }

    private async Task GuardarAsync()
    {
        try
        {
            var copia = Sessao.Exportar();
            // No session to export means the stored copy is removed rather than left stale.
            if (copia is null) await Armazem.LimparAsync();
            else await Armazem.GuardarAsync(copia);
        }
        catch
        {
            // Sem armazenamento, a sessão simplesmente não sobrevive ao f5 — nunca parte a página.
        }
    }
}
