/*
 * Immutable result of one quota issue, holding its period, dates, totals and a read-only list of
 * issued quotas.
 */
using System;
using System.Collections.Generic;

namespace NordaFen.Contracts.ContasCorrentes;

public sealed record RespostaDaEmissao(
    Guid EmissaoId,
    string Periodo,
    DateOnly DataDeEmissao,
    DateOnly DataDeVencimento,
    decimal TotalOrdinario,
    decimal TotalFundoDeReserva,
    decimal TotalEmitido,
    int NumeroDeEncargos,
    IReadOnlyList<QuotaEmitida> Quotas);

/// <summary>
/// One fraction's issued line, with its permillage, quota and reserve-fund amount.
/// </summary>
public sealed record QuotaEmitida(
    Guid FracaoId,
    string Fracao,
    decimal Permilagem,
    decimal Quota,
    decimal FundoDeReserva);
