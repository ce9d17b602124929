/*
 * Issues an access token for a user, optionally tied to a condominium and role.
 */
namespace NordaFen.Application.Autenticacao;

/// <summary>Emite tokens de acesso.</summary>
public interface IEmissorDeTokens
{
    TokenEmitido Emitir(Guid utilizadorId, string email, string nome, Guid? condominioId = null, string? papel = null);
}
