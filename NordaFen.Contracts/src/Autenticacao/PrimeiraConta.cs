namespace NordaFen.Contracts.Autenticacao;

/// <summary>
/// Indica se a primeira conta ainda pode ser criada.
/// </summary>
public sealed record PrimeiraConta(bool Disponivel);
