namespace NordaFen.Contracts.ContasCorrentes;

/// <summary>Saldo de uma fração: o que deve e o que dele está vencido (em atraso).</summary>
public sealed record SaldoDaFracao(
    Guid FracaoId,
    string Fracao,
    decimal Permilagem,
    decimal Saldo,
    decimal EmAtraso);
