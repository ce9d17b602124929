namespace NordaFen.Contracts.Autenticacao;

/// <summary>Primeira conta do sistema.</summary>
public sealed record PedidoDePrimeiraConta(
    string Nome,
    string Email,
    string Senha);
