/*
 * Carries the yearly totals for Ano (orcado, executado, Desvio, ForaDoOrcamento, PorPagar) plus
 * per-line detail in Linhas.
 */
using System.Collections.Generic;
namespace NordaFen.Contracts.Despesas;
public sealed record ExecucaoDoOrcamento(int Ano, bool OrcamentoAprovado, decimal TotalOrcado, decimal TotalExecutado, decimal Desvio, decimal ForaDoOrcamento, decimal PorPagar, IReadOnlyList<LinhaDaExecucao> Linhas);
