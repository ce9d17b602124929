/*
 * One line of an execution summary; RubricaId and PercentagemExecutada may be null.
 */
using System;
namespace NordaFen.Contracts.Despesas;
public sealed record LinhaDaExecucao(Guid? RubricaId, string Rubrica, decimal Orcado, decimal Executado, decimal Desvio, decimal? PercentagemExecutada);
