/*
 * Request record holding one decimal Valor, with no sign or range check here.
 */
namespace NordaFen.Contracts.Contas;

public sealed record PedidoDeFundoDeReservaNaDo(decimal Valor);
