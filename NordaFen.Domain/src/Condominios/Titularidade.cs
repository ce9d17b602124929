using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Condominios;

/// <summary>
/// Quem é o titular da fracção e durante que período.
/// </summary>
public sealed class Titularidade : Entidade, IDeCondominio
{
    private Titularidade() { } // ORM

    internal Titularidade(Guid condominioId, Guid fracaoId, Guid condominoId, DateOnly desde)
    {
        CondominioId = condominioId;
        FracaoId = fracaoId;
        CondominoId = condominoId;
        Desde = desde;
    }

    public Guid CondominioId { get; private set; }
    public Guid FracaoId { get; private set; }
    public Guid CondominoId { get; private set; }
    public DateOnly Desde { get; private set; }
    public DateOnly? Ate { get; private set; }

    public bool EmCurso => Ate is null;

    /// <summary>
    /// Both ends are inclusive, and an open record covers every day from its start onward.
    /// </summary>
    public bool AbrangeO(DateOnly dia) => Desde <= dia && (Ate is null || dia <= Ate.Value);

    /// <summary>
    /// The end date is not checked against the start date here. The callers in Fracao keep the
    /// order.
    /// </summary>
    internal void Terminar(DateOnly ate) => Ate = ate;

    /// <summary>Corrige a data de entrada do titular.</summary>
    internal void CorrigirEntrada(DateOnly desde) => Desde = desde;

    /// <summary>
    /// Clearing the end date makes this record the current one again.
    /// </summary>
    internal void Reabrir() => Ate = null;
}
