namespace NordaFen.Contracts.ContasCorrentes;

/// <summary>
/// Uma linha do aviso mensal: descrição e valor.
/// </summary>
public sealed record LinhaDoAviso(string Descricao, decimal Valor);
