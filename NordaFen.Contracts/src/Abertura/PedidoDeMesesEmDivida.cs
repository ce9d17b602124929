/*
 * Request record: a fraction, a from/to year-month range and two decimal amounts.
 */
namespace NordaFen.Contracts.Abertura;

public sealed record PedidoDeMesesEmDivida(
    Guid FracaoId,
    int DeAno,
    int DeMes,
    int AteAno,
    int AteMes,
    decimal Quota,
    decimal FundoDeReserva);
