using System;
using System.Collections.Generic;
using System.Linq;
using NordaFen.Contracts.Autenticacao;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// O estado da sessão de quem está na aplicação: os tokens, as datas em que expiram, os
/// condomínios acessíveis e aquele que foi escolhido, com o papel.
/// </summary>
public sealed class EstadoDeSessao
{
    public string? Token { get; private set; }
    public DateTimeOffset Expira { get; private set; }
    public string? TokenDeRenovacao { get; private set; }
    public DateTimeOffset RenovacaoExpira { get; private set; }

    public string? Nome { get; private set; }

    /// <summary>
    /// Os condomínios a que esta pessoa tem acesso.
    /// </summary>
    public IReadOnlyList<CondominioAcessivel> Condominios { get; private set; } = Array.Empty<CondominioAcessivel>();

    /// <summary>
    /// O condomínio onde esta pessoa mexe agora, e com que papel. Fica vazio até ser escolhido.
    /// </summary>
    public Guid? CondominioId { get; private set; }
    public string? Condominio { get; private set; }
    public string? Papel { get; private set; }

    public bool Autenticado
        => Token is not null;

    /// <summary>
    /// Já há um condomínio escolhido nesta sessão.
    /// </summary>
    public bool CondominioEscolhido
        => CondominioId is not null;

    /// <summary>
    /// O acesso conta como por expirar quando falta um minuto ou menos.
    /// </summary>
    private static readonly TimeSpan MargemDeRenovacao = TimeSpan.FromMinutes(1);

    /// <summary>
    /// With a one-minute margin, an expiry 30 seconds ahead counts as expiring, and so does one
    /// already past, since the difference is then negative.
    /// </summary>
    public bool AcessoPorExpirar(DateTimeOffset agora)
        => Token is not null && Expira - agora <= MargemDeRenovacao;

    public bool EAdministrador
        => Papel == "Administrador";

    public void GuardarEntrada(RespostaDeEntrada resposta, string nome)
    {
        Token = resposta.Token;
        Expira = resposta.Expira;
        TokenDeRenovacao = resposta.TokenDeRenovacao;
        RenovacaoExpira = resposta.RenovacaoExpira;
        Nome = nome;
        Condominios = resposta.Condominios;
        // A new login clears the previous choice, so a condominium must be chosen again before any
        // role applies.
        CondominioId = null;
        Condominio = null;
        Papel = null;

        Mudou?.Invoke();
    }

    /// <summary>
    /// Acrescenta um condomínio à lista da sessão, substituindo o que tiver o mesmo Id, e mantém
    /// a lista ordenada pelo nome. Não escolhe o condomínio.
    /// </summary>
    public void AcrescentarCondominio(CondominioAcessivel condominio)
    {
        // Removing by Id before appending keeps at most one entry per Id; the new entry wins over
        // the old one.
        Condominios = Condominios.Where(c => c.Id != condominio.Id).Append(condominio)
            .OrderBy(c => c.Nome, StringComparer.CurrentCulture).ToList();

        Mudou?.Invoke();
    }

    public void GuardarCondominio(RespostaDeCondominioEscolhido resposta)
    {
        Token = resposta.Token;
        Expira = resposta.Expira;
        TokenDeRenovacao = resposta.TokenDeRenovacao;
        RenovacaoExpira = resposta.RenovacaoExpira;
        CondominioId = resposta.CondominioId;
        Condominio = resposta.Nome;
        Papel = resposta.Papel;

        Mudou?.Invoke();
    }

    public void GuardarRenovacao(RespostaDeRenovacao resposta)
    {
        Token = resposta.Token;
        Expira = resposta.Expira;
        TokenDeRenovacao = resposta.TokenDeRenovacao;
        RenovacaoExpira = resposta.RenovacaoExpira;
        // Renewal replaces the whole session, including the list and the chosen condominium, not
        // only the tokens.
        Nome = resposta.Nome;
        Condominios = resposta.Condominios;
        CondominioId = resposta.CondominioId;
        Condominio = resposta.Condominio;
        Papel = resposta.Papel;

        Mudou?.Invoke();
    }

    public void Sair()
    {
        Token = null;
        Expira = default;
        TokenDeRenovacao = null;
        RenovacaoExpira = default;
        Nome = null;
        Condominios = Array.Empty<CondominioAcessivel>();
        CondominioId = null;
        Condominio = null;
        Papel = null;

        Mudou?.Invoke();
    }

    public SessaoGuardada? Exportar()
    {
        if (Token is null)
        {
            return null;
        }

        // A missing renewal token or name is saved as an empty string; Importar then rejects an
        // empty renewal token.
        return new SessaoGuardada(Token, Expira, TokenDeRenovacao ?? string.Empty, RenovacaoExpira, Nome ?? string.Empty, Condominios, CondominioId, Condominio, Papel);
    }

    /// <summary>
    /// Returns false and leaves the current state untouched when the renewal token has expired or
    /// is empty; an expired access token alone does not block the import.
    /// </summary>
    public bool Importar(SessaoGuardada guardada, DateTimeOffset agora)
    {
        if (guardada.RenovacaoExpira <= agora || string.IsNullOrEmpty(guardada.TokenDeRenovacao))
        {
            return false;
        }

        Token = guardada.Token;
        Expira = guardada.Expira;
        TokenDeRenovacao = guardada.TokenDeRenovacao;
        RenovacaoExpira = guardada.RenovacaoExpira;
        Nome = guardada.Nome;
        Condominios = guardada.Condominios;
        CondominioId = guardada.CondominioId;
        Condominio = guardada.Condominio;
        Papel = guardada.Papel;

        Mudou?.Invoke();
        return true;
    }

    /// <summary>
    /// A sessão já foi restaurada. Só avisa <see cref="Mudou"/> da primeira vez.
    /// </summary>
    public bool Restaurada { get; private set; }

    public void MarcarRestaurada()
    {
        if (Restaurada)
        {
            return;
        }

        // Set before raising the event, so a handler that calls back here returns early.
        Restaurada = true;
        Mudou?.Invoke();
    }

    public event Action? Mudou;
}
