namespace NordaFen.Contracts.ContasCorrentes;

/// <summary>Mapa de contas-correntes de um condomínio: totais e saldo/atraso por fração.</summary>
public sealed record ResumoDeContasCorrentes(
    Guid CondominioId,
    string Condominio,
    decimal TotalEmDivida,
    decimal TotalEmAtraso,
    IReadOnlyList<SaldoDaFracao> Fracoes);
