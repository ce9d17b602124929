using Microsoft.AspNetCore.Components;

namespace NordaFen.Shared.Componentes;

/// <summary>
/// O formulário do cadastro de um condomínio, para a criação e para a edição.
/// </summary>
public partial class FormularioDeCondominio
{
    /// <summary>
    /// Shared with the parent and edited in place by every binding; the form never copies it.
    /// </summary>
    [Parameter, EditorRequired]
    public ModeloDeCondominio Modelo { get; set; } = default!;

    [Parameter, EditorRequired]
    public string TextoDoBotao { get; set; } = default!;

    [Parameter]
    public EventCallback OnSubmeter { get; set; }

    /// <summary>
    /// While true the submit button is disabled, blocking a second submission.
    /// </summary>
    [Parameter]
    public bool Ocupado { get; set; }

    /// <summary>O dia de hoje deste lado do cliente.</summary>
    private static DateOnly Hoje => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Acrescenta a primeira linha quando a opção liga, para haver donde começar.
    /// </summary>
    private void AoMarcarAnosAnteriores()
    {
        // Only adds a row when the list is empty, so unticking and ticking again keeps the rows
        // already typed instead of stacking a new blank one.
        if (Modelo.HaAnosAnteriores && Modelo.ValoresAnteriores.Count == 0)
        {
            Modelo.AcrescentarAnoAnterior(Hoje);
        }
    }

    /// <summary>
    /// Desligado quando já há quotas ou pagamentos registados: o início e o regime de quotas
    /// ficam então como estão.
    /// </summary>
    [Parameter]
    public bool ArranqueAlteravel { get; set; } = true;
}
