namespace NordaFen.Contracts.Autenticacao;

/// <summary>
/// Resposta da renovação: token novo E um de renovação novo, mais o estado
/// atual — lista de condomínios e condomínio escolhido.
/// </summary>
public sealed record RespostaDeRenovacao(
    string Token,
    DateTimeOffset Expira,
    string TokenDeRenovacao,
    DateTimeOffset RenovacaoExpira,
    string Nome,
    string Email,
    IReadOnlyList<CondominioAcessivel> Condominios,
    Guid? CondominioId,
    string? Condominio,
    string? Papel);
