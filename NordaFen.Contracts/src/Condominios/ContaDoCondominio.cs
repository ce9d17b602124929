/*
 * Immutable record holding an account's id, type, designation and opening balance.
 */
namespace NordaFen.Contracts.Condominios;

public sealed record ContaDoCondominio(Guid Id, string Tipo, string Designacao, decimal SaldoInicial);
