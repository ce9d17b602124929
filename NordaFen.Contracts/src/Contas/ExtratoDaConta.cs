/*
 * Account statement for the De to Ate dates, carrying opening balance, a read-only movement list
 * and closing balance.
 */
namespace NordaFen.Contracts.Contas;

public sealed record ExtratoDaConta(
    string Conta,
    string Nome,
    DateOnly De,
    DateOnly Ate,
    decimal SaldoAnterior,
    IReadOnlyList<MovimentoDaConta> Movimentos,
    decimal SaldoFinal);
