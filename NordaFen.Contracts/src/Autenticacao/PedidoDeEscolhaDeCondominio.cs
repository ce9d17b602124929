namespace NordaFen.Contracts.Autenticacao;

// Troca do condomínio ativo. Recebe o id do condomínio escolhido e o token de
// renovação da entrada.
public sealed record PedidoDeEscolhaDeCondominio(Guid CondominioId, string TokenDeRenovacao);
