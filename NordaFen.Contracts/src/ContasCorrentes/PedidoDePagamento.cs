namespace NordaFen.Contracts.ContasCorrentes;

/// <summary>Pedido de pagamento de uma fração.</summary>
public sealed record PedidoDePagamento(Guid FracaoId, decimal Valor, DateOnly Data, string Modo, string? Referencia);
