/*
 * Request record: a fraction plus a from/to year-month range, with no amounts.
 */
namespace NordaFen.Contracts.Abertura;

public sealed record PedidoDeMesesPagos(
    Guid FracaoId,
    int DeAno,
    int DeMes,
    int AteAno,
    int AteMes);
