namespace NordaFen.Contracts.ContasCorrentes;

/// <summary>Uma linha do extrato: o saldo é o acumulado depois dela.</summary>
public sealed record LinhaDeExtrato(
    DateOnly Data,
    string Tipo,
    string Descricao,
    decimal Debito,
    decimal Credito,
    decimal Saldo,
    bool EmAtraso);
