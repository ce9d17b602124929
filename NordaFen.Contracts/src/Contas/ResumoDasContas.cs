/*
 * Immutable positional record that pairs a list of SaldoDaConta rows with one
 * FundoDeReservaPorTransferir; DataDeArranque can be null.
 */
using System;
using System.Collections.Generic;

namespace NordaFen.Contracts.Contas;

public sealed record ResumoDasContas(
    DateOnly? DataDeArranque,
    IReadOnlyList<SaldoDaConta> Contas,
    FundoDeReservaPorTransferir FundoDeReserva);
