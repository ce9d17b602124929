namespace NordaFen.Contracts.Autenticacao;

/// <summary>
/// Resposta da escolha de condomínio: token novo com o condomínio e o papel.
/// </summary>
public sealed record RespostaDeCondominioEscolhido(
    string Token,
    DateTimeOffset Expira,
    string TokenDeRenovacao,
    DateTimeOffset RenovacaoExpira,
    Guid CondominioId,
    string Nome,
    string Papel);
