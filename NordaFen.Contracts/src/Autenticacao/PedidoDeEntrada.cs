namespace NordaFen.Contracts.Autenticacao;

// Entrada com email e senha.
public sealed record PedidoDeEntrada(string Email, string Senha);
