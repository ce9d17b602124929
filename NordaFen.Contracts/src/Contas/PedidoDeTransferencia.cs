/*
 * Transfer request with a date, De and Para account strings, a decimal value and a description,
 * unvalidated here.
 */
namespace NordaFen.Contracts.Contas;

public sealed record PedidoDeTransferencia(
    DateOnly Data,
    string De,
    string Para,
    decimal Valor,
    string Descricao);
