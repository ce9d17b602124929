/*
 * Wraps PedidoDeCondomino data with a FracaoId and Desde date, both nullable.
 */
namespace NordaFen.Contracts.Condominos;

public sealed record PedidoDeRegistoDeCondomino(
    PedidoDeCondomino Dados,
    Guid? FracaoId,
    DateOnly? Desde);
