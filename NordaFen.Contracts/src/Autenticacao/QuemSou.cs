namespace NordaFen.Contracts.Autenticacao;

/// <summary>
/// Quem está autenticado e em que condomínio.
/// </summary>
public sealed record QuemSou(
    Guid UtilizadorId,
    string Nome,
    string Email,
    Guid? CondominioId,
    string? Papel);
