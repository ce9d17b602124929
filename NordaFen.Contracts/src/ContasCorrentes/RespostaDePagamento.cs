/*
 * Immutable payment result giving the amount, the part applied, the part left unapplied, and the
 * charges it settled.
 */
using System;
using System.Collections.Generic;

namespace NordaFen.Contracts.ContasCorrentes;

public sealed record RespostaDePagamento(
    Guid PagamentoId,
    decimal Valor,
    decimal Imputado,
    decimal PorImputar,
    IReadOnlyList<EncargoLiquidado> Liquidados);

public sealed record EncargoLiquidado(Guid EncargoId, string Descricao, decimal Valor);
