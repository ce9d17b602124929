namespace NordaFen.Contracts.Autenticacao;

// Renova a sessão, recebendo o token de renovação.
public sealed record PedidoDeRenovacao(string TokenDeRenovacao);
