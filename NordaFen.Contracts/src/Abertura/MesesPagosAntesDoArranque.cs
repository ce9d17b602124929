/*
 * Immutable record pairing a fraction's id and label with an amount and month labels.
 */
namespace NordaFen.Contracts.Abertura;

public sealed record MesesPagosAntesDoArranque(
    Guid Id,
    Guid FracaoId,
    string Fracao,
    decimal Valor,
    IReadOnlyList<string> Meses);
