/*
 * Immutable positional record of four decimal amounts; nothing here relates or checks them.
 */
namespace NordaFen.Contracts.Contas;

public sealed record FundoDeReservaPorTransferir(
    decimal NaDoNoArranque,
    decimal Recebido,
    decimal Transferido,
    decimal PorTransferir);
