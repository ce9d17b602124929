/*
 * Immutable positional record of two strings and four decimals per Conta; Saldo is stored here,
 * not computed.
 */
namespace NordaFen.Contracts.Contas;

public sealed record SaldoDaConta(
    string Conta,
    string Nome,
    decimal SaldoInicial,
    decimal Entradas,
    decimal Saidas,
    decimal Saldo);
