using Microsoft.AspNetCore.Components;

namespace NordaFen.Shared.Componentes;

/// <summary>
/// Uma janela sobre a página, mostrada só enquanto está aberta; quem a usa decide o que fazer ao
/// fechar.
/// </summary>
public partial class Janela
{
    [Parameter]
    public bool Aberta { get; set; }

    /// <summary>O botão de fechar da janela; quem a usa é que a fecha.</summary>
    [Parameter]
    public EventCallback AoFechar { get; set; }

    [Parameter]
    public string? Titulo { get; set; }

    /// <summary>A classe do tamanho da janela; "" dá a mais pequena.</summary>
    [Parameter]
    public string Tamanho { get; set; } = "modal-lg";

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
}
