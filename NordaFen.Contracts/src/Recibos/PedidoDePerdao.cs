/*
 * Immutable records: one holds only a Motivo string, the other a line with nullable EncargoId, Ano
 * and Mes.
 */
namespace NordaFen.Contracts.Recibos;

public sealed record PedidoDePerdao(string Motivo);

public sealed record LinhaPedida(
    Guid? EncargoId,
    string Tipo,
    int? Ano,
    int? Mes,
    decimal Valor);
