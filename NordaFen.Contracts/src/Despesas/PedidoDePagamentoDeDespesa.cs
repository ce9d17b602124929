namespace NordaFen.Contracts.Despesas;

// O tesoureiro indica quando e por que conta pagou a fatura. A conta é opcional.
public sealed record PedidoDePagamentoDeDespesa(DateOnly DataDePagamento, string? Conta = null);
