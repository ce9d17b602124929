namespace NordaFen.Application.Autenticacao;

/// <summary>
/// As sessões abertas, cada uma guardada por um token de renovação que o cliente conserva.
/// </summary>
public interface ISessoes
{
    /// <summary>Abre a sessão da pessoa, ainda sem condomínio escolhido.</summary>
    Task<SessaoAberta> AbrirAsync(Guid utilizadorId, CancellationToken ct = default);

    /// <summary>Prende a sessão ao condomínio e ao papel que a pessoa escolheu.</summary>
    Task<SessaoAberta> PrenderAsync(string tokenDeRenovacao, Guid utilizadorId, Guid condominioId, string papel, CancellationToken ct = default);

    /// <summary>Retoma a sessão que o cliente guardou, a partir do token de renovação.</summary>
    Task<SessaoRetomada> RenovarAsync(string tokenDeRenovacao, CancellationToken ct = default);

    /// <summary>Logout: o token de renovação deixa de valer.</summary>
    Task FecharAsync(string tokenDeRenovacao, CancellationToken ct = default);

    /// <summary>Tira da tabela as que ninguém renovou há mais do que isto.</summary>
    Task<int> ApagarCaducadasAsync(TimeSpan retencao, CancellationToken ct = default);
}
