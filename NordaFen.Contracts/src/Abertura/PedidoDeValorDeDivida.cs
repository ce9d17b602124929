/*
 * Request record wrapping a single decimal amount and nothing else.
 */
namespace NordaFen.Contracts.Abertura;

public sealed record PedidoDeValorDeDivida(decimal Valor);
