using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using NordaFen.Application.Autenticacao;
using NordaFen.Application.Comum;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Autenticacao;

/// <summary>
/// As sessões são <i>guardadas</i>: cada renovação revoga o token usado e abre outro na
/// mesma cadeia (<see cref="TokenDeRenovacao.SubstituidoPor"/>); um token já substituído que
/// volte a aparecer revoga todas as sessões do utilizador.
/// </summary>
public sealed class Sessoes : ISessoes
{
    private readonly NordaFenDbContext _db;
    private readonly IRelogio _relogio;
    private readonly ILogger<Sessoes> _registo;
    /// <summary>
    /// Lifetime of every refresh token issued here, both at login and on each rotation.
    /// </summary>
    private readonly TimeSpan _validade;

    public Sessoes(NordaFenDbContext db, IRelogio relogio, ILogger<Sessoes> registo,
        TimeSpan validade)
    {
        _db = db;
        _relogio = relogio;
        _registo = registo;
        _validade = validade;
    }

    public async Task<SessaoAberta> AbrirAsync(Guid utilizadorId, CancellationToken ct = default)
    {
        // Only the record with the digest is stored; the plain value goes back to the caller once
        // and cannot be read again.
        var (registo, valor) = TokenDeRenovacao.Criar(utilizadorId, _relogio.Agora, _validade);
        _db.TokensDeRenovacao.Add(registo);
        await _db.SaveChangesAsync(ct);
        return new SessaoAberta(valor, registo.Expira);
    }

    public async Task<SessaoAberta?> PrenderAsync(string tokenDeRenovacao, Guid utilizadorId,
        Guid condominioId, string papel, CancellationToken ct = default)
    {
        var actual = await ValidoAsync(tokenDeRenovacao, ct);
        // A valid token belonging to another user is refused without rotating, so it stays usable
        // by its owner.
        if (actual is null || actual.UtilizadorId != utilizadorId)
        {
            return null;
        }

        // Rotation and revocation are saved together in the next SaveChanges; if that fails,
        // neither is kept.
        var (novo, valor) = Rodar(actual, condominioId, papel);
        await _db.SaveChangesAsync(ct);
        return new SessaoAberta(valor, novo.Expira);
    }

    public async Task<SessaoRetomada?> RenovarAsync(string tokenDeRenovacao, CancellationToken ct = default)
    {
        var actual = await ValidoAsync(tokenDeRenovacao, ct);
        if (actual is null)
        {
            return null;
        }

        // A token with no condominium keeps its issued role, since there is no access link to
        // check.
        var papel = actual.Papel;
        if (actual.CondominioId is { } condominioId)
        {
            var acesso = await _db.Acessos
                .SingleOrDefaultAsync(a => a.UtilizadorId == actual.UtilizadorId
                    && a.CondominioId == condominioId, ct);
            if (acesso is null)
            {
                // O acesso deixou de existir desde que o token foi emitido.
                actual.Revogar(_relogio.Agora);
                await _db.SaveChangesAsync(ct);
                return null;
            }
            // O papel actual é o da ligação, não o da emissão.
            papel = acesso.Papel.ToString();
        }

        var (novo, valor) = Rodar(actual, actual.CondominioId, papel);
        await _db.SaveChangesAsync(ct);
        // Read after saving, so the rotation is already stored even if this read fails.
        var utilizador = await _db.Users.SingleAsync(u => u.Id == actual.UtilizadorId, ct);
        return new SessaoRetomada(utilizador.Id, utilizador.Email!, utilizador.Nome,
            novo.CondominioId, novo.Papel, valor, novo.Expira);
    }

    public async Task FecharAsync(string tokenDeRenovacao, CancellationToken ct = default)
    {
        // Looked up by digest alone, so an expired or already revoked token is also revoked again,
        // which Revogar keeps as a no-op.
        var actual = await PorResumoAsync(tokenDeRenovacao, ct);
        if (actual is null)
        {
            // Token desconhecido: não há sessão a fechar.
            return;
        }
        // Sai a SESSÃO do token dado, não as do utilizador: convém que um cliente fechado num
        // separador não derrube a app aberta noutro.
        actual.Revogar(_relogio.Agora);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<int> ApagarCaducadasAsync(TimeSpan retencao, CancellationToken ct = default)
    {
        if (retencao < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(retencao), retencao, "A retenção não pode ser negativa.");
        }
        // Deletes only tokens expired more than the retention ago; a zero retention removes every
        // expired token.
        var limite = _relogio.Agora - retencao;
        // Um só DELETE, sem carregar as linhas.
        return await _db.TokensDeRenovacao.Where(t => t.Expira < limite).ExecuteDeleteAsync(ct);
    }

    private (TokenDeRenovacao Registo, string Valor) Rodar(TokenDeRenovacao actual, Guid? condominioId, string papel)
    {
        // The new token inherits the user and gets a full validity from now, not the rest of the
        // old one.
        var (novo, valor) = TokenDeRenovacao.Criar(actual.UtilizadorId, _relogio.Agora, _validade, condominioId, papel);
        _db.TokensDeRenovacao.Add(novo);
        // O token actual fica revogado e aponta para o seguinte da cadeia.
        actual.Revogar(_relogio.Agora, novo.Id);
        return (novo, valor);
    }

    /// <summary>
    /// O token de renovação em uso — com duas precauções: token substituído
    /// reapresentado ⇒ todas as sessões do utilizador revogadas (anomalia: resposta perdida ou
    /// token roubado); token caducado, revogado ou desconhecido ⇒ <c>null</c>.
    /// </summary>
    private async Task<TokenDeRenovacao?> ValidoAsync(string? valor, CancellationToken ct)
    {
        // An unknown value yields null, just like an expired or revoked one, so the caller cannot
        // tell them apart.
        var registo = await PorResumoAsync(valor, ct);
        if (registo is null)
        {
            return null;
        }
        if (registo.Activo(_relogio.Agora))
        {
            return registo;
        }
        // Only a replaced token triggers the mass revocation; one closed by logout has no
        // successor and just returns null.
        if (registo.SubstituidoPor is not null)
        {
            await RevogarTudoAsync(registo.UtilizadorId, ct);
            _registo.LogWarning("Token de renovação já substituído reapresentado para o utilizador {Utilizador}. Todas as sessões foram revogadas.",
                registo.UtilizadorId);
        }
        return null;
    }

    /// <summary>Procura o registo pelo resumo exacto do token.</summary>
    private Task<TokenDeRenovacao?> PorResumoAsync(string? valor, CancellationToken ct)
    {
        // The database is searched by the digest, because the plain value is never stored.
        var resumo = TokenDeRenovacao.ResumoDe(valor!);
        return _db.TokensDeRenovacao.SingleOrDefaultAsync(t => t.Resumo == resumo, ct);
    }

    private async Task RevogarTudoAsync(Guid utilizadorId, CancellationToken ct)
    {
        var agora = _relogio.Agora;
        // Só os ainda por revogar: os já revogados mantêm a sua data.
        foreach (var registo in await _db.TokensDeRenovacao
            .Where(t => t.UtilizadorId == utilizadorId && t.Revogado == null)
            .ToListAsync(ct))
        {
            registo.Revogar(agora);
        }
        // Saved here, before ValidoAsync returns null, so the revocation persists even though the
        // request itself fails.
        await _db.SaveChangesAsync(ct);
    }
}
