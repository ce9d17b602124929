namespace NordaFen.Contracts.Autenticacao;

// Saída da conta, recebendo o token de renovação da entrada.
public sealed record PedidoDeSaida(string TokenDeRenovacao);
