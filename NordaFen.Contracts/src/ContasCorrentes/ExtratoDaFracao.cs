namespace NordaFen.Contracts.ContasCorrentes;

/// <summary>Extrato de uma fração: débitos, créditos, saldo e crédito por imputar.</summary>
public sealed record ExtratoDaFracao(
    Guid FracaoId,
    string Fracao,
    decimal Permilagem,
    decimal TotalDebitado,
    decimal TotalCreditado,
    decimal Saldo,
    decimal EmAtraso,
    decimal CreditoPorImputar,
    IReadOnlyList<LinhaDeExtrato> Linhas);
