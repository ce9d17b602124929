namespace NordaFen.Contracts.Autenticacao;

/// <summary>
/// Resposta de entrada: o token e a sua expiração, o token de renovação e a
/// sua expiração, e a lista de condomínios acessíveis à pessoa.
/// </summary>
public sealed record RespostaDeEntrada(
    string Token,
    DateTimeOffset Expira,
    string TokenDeRenovacao,
    DateTimeOffset RenovacaoExpira,
    IReadOnlyList<CondominioAcessivel> Condominios);
