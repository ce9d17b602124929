/*
 * Immutable value record for one line, with nullable EncargoId, Ano and Mes.
 */
namespace NordaFen.Contracts.Recibos;

public sealed record LinhaDeRecibo(
    Guid? EncargoId,
    string Tipo,
    string Descricao,
    int? Ano,
    int? Mes,
    decimal EmDivida,
    decimal Valor,
    bool Antecipada);
