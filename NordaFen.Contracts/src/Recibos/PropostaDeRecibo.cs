/*
 * Immutable record grouping included and excluded LinhaDeRecibo lists with totals, plus optional
 * DividaPerdoada entries.
 */
namespace NordaFen.Contracts.Recibos;

public sealed record PropostaDeRecibo(
    Guid FracaoId,
    string Fracao,
    string Pagador,
    decimal Valor,
    IReadOnlyList<LinhaDeRecibo> Linhas,
    IReadOnlyList<LinhaDeRecibo> Excluidas,
    decimal Credito,
    decimal DividaTotal,
    IReadOnlyList<DividaPerdoada>? Perdoadas = null);

public sealed record DividaPerdoada(
    Guid EncargoId,
    string Descricao,
    decimal Valor,
    DateOnly Em,
    string Motivo);
