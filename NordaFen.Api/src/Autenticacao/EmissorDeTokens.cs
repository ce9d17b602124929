using System.Security.Claims;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using NordaFen.Application.Autenticacao;
using NordaFen.Application.Comum;

namespace NordaFen.Api.Autenticacao;

/// <summary>
/// Os nomes das reivindicações que o token de acesso leva: quem é, e — depois de escolher — em
/// que condomínio está e com que papel (<c>PapelNoCondominio</c>: "Administrador" ou "Condomino").
/// </summary>
public static class Reivindicacoes
{
    public const string Utilizador = "sub";
    public const string Email = "email";
    public const string Nome = "name";
    public const string Condominio = "condominio";
    public const string Papel = "papel";
}

/// <summary>
/// Tokens de acesso JWT assinados com HS256 pela chave <c>Jwt:Chave</c>. Vivem pouco: o cliente
/// renova-os um minuto antes de expirarem, com o token de renovação das <see cref="ISessoes"/>.
/// </summary>
public sealed class EmissorDeTokens(SymmetricSecurityKey chave, IRelogio relogio) : IEmissorDeTokens
{
    public static readonly TimeSpan Validade = TimeSpan.FromMinutes(15);

    public TokenEmitido Emitir(Guid utilizadorId, string email, string nome, Guid? condominioId = null, string? papel = null)
    {
        var agora = relogio.Agora;
        var identidade = new ClaimsIdentity(
        [
            new Claim(Reivindicacoes.Utilizador, utilizadorId.ToString()),
            new Claim(Reivindicacoes.Email, email),
            new Claim(Reivindicacoes.Nome, nome),
        ]);
        // Sem condomínio escolhido, o token só serve para escolher um ou criar outro.
        if (condominioId is { } id)
            identidade.AddClaim(new Claim(Reivindicacoes.Condominio, id.ToString()));
        if (papel is not null)
            identidade.AddClaim(new Claim(Reivindicacoes.Papel, papel));

        var expira = agora.Add(Validade);
        var valor = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = identidade,
            IssuedAt = agora.UtcDateTime,
            NotBefore = agora.UtcDateTime,
            Expires = expira.UtcDateTime,
            SigningCredentials = new SigningCredentials(chave, SecurityAlgorithms.HmacSha256),
        });
        return new TokenEmitido(valor, expira);
    }
}
