/*
 * Immutable request giving the year, month and due date of a quota issue.
 */
using System;

namespace NordaFen.Contracts.ContasCorrentes;

public sealed record PedidoDeEmissaoDeQuotas(int Ano, int Mes, DateOnly DataDeVencimento);
