using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;

namespace NordaFen.Infrastructure.Autenticacao;

/// <summary>
/// Um utilizador pode ter vários acessos (um a vários condomínios, desde
/// o arranque). O <c>CondominioId</c> da reivindicação é o condomínio ACTIVO na sessão;
/// trocar de condomínio reemite o token.
/// </summary>
public sealed class Utilizador : IdentityUser<Guid>
{
    /// <summary>
    /// Display name returned with the resumed session.
    /// </summary>
    public string Nome { get; set; } = string.Empty;

    /// <summary>
    /// O link de convite: o MESMO padrão do token de renovação — 32 bytes 'random', em
    /// 'base64url' no link do email, e aqui só um RESUMO SHA-256 (<see cref="TokenDeRenovacao.ResumoDe"/>),
    /// para a base de dados furtada não convidar ninguém. <c>null</c> depois de usado.
    /// </summary>
    public string? ResumoDoConvite { get; set; }

    /// <summary>
    /// Read together with ResumoDoConvite; both are cleared when the invitation is used.
    /// </summary>
    public DateTimeOffset? ConviteExpira { get; set; }

    /// <summary>
    /// Gera o link novo e põe o resumo no utilizador — devolve-o UMA VEZ, para o e-mail. Um
    /// convite ainda válido é <b>substituído</b>, não acrescentado: reenviar é emitir outro link
    /// e o anterior deixa de contar.
    /// </summary>
    public string Convidar(DateTimeOffset agora, TimeSpan validade)
    {
        // Same format as the refresh token, and its digest is produced by the same ResumoDe.
        var link = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // Overwrites any earlier digest, so an older link stops matching at once.
        ResumoDoConvite = TokenDeRenovacao.ResumoDe(link);
        ConviteExpira = agora.Add(validade);
        return link;
    }

    /// <summary>Gastar o convite — o link não se reutiliza.</summary>
    public void GastarConvite()
    {
        // Clearing both fields makes the same link fail on a second use.
        ResumoDoConvite = null;
        ConviteExpira = null;
    }

    public ICollection<AcessoACondominio> Acessos { get; set; } = [];
}
