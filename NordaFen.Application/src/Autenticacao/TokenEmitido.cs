namespace NordaFen.Application.Autenticacao;

/// <summary>O que o servidor volta a quem entra.</summary>
public sealed record TokenEmitido(string Valor, DateTimeOffset Expira);

/// <summary>Uma sessão aberta — o token de renovação com que o cliente pede novos access tokens.</summary>
public sealed record SessaoAberta(string TokenDeRenovacao, DateTimeOffset Expira);

/// <summary>
/// Carries a fresh refresh token, so the one just presented should not be reused.
/// </summary>
public sealed record SessaoRetomada(
    Guid UtilizadorId,
    string Email,
    string? Nome,
    Guid? CondominioId,
    string Papel,
    string TokenDeRenovacao,
    DateTimeOffset Expira);
