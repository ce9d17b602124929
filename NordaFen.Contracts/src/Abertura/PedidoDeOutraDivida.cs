/*
 * Request record: a fraction, a free-text type and description, and an amount.
 */
namespace NordaFen.Contracts.Abertura;

public sealed record PedidoDeOutraDivida(
    Guid FracaoId,
    string Tipo,
    string Descricao,
    decimal Valor);
