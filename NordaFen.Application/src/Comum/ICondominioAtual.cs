namespace NordaFen.Application.Comum;

/// <summary>
/// O condomínio em que a pessoa está neste pedido.
/// </summary>
public interface ICondominioAtual
{
    /// <summary>
    /// The id of the building that every building-scoped service below works in.
    /// </summary>
    Guid Id { get; }
}
