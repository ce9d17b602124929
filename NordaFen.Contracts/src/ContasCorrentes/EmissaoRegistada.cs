/*
 * Immutable positional record of an EmissaoId with its Periodo string, two DateOnly dates, a
 * decimal total and an int count.
 */
using System;

namespace NordaFen.Contracts.ContasCorrentes;

public sealed record EmissaoRegistada(
    Guid EmissaoId,
    string Periodo,
    DateOnly DataDeEmissao,
    DateOnly DataDeVencimento,
    decimal TotalEmitido,
    int NumeroDeEncargos);
