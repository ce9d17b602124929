/*
 * Builds a read-only list of the current condominium's fractions, each paired with its current
 * holder, plus their total permilagem and whether it matches the condominium total. The
 * condominium id comes from ICondominioAtual, and every query runs without tracking. Each fraction
 * is mapped through Resumir.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Fracoes;
using NordaFen.Application.Comum;
using NordaFen.Contracts.Fracoes;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Fracoes;

public sealed class ConsultaDeFracoes : IConsultaDeFracoes
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public ConsultaDeFracoes(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    public async Task<ListaDeFracoes?> DoCondominioAtualAsync(CancellationToken ct = default)
    {
        var condominioId = _condominioAtual.Id;
        // An empty id returns null before any query. An id with no matching condominium also
        // returns null, below.
        if (condominioId == Guid.Empty) return null;

        var condominio = await _db.Condominios.AsNoTracking()
            .Where(c => c.Id == condominioId)
            .Select(c => new { c.Id, c.Nome })
            .SingleOrDefaultAsync(ct);
        if (condominio is null) return null;

        var fracoes = await _db.Fracoes.AsNoTracking()
            .OrderBy(f => f.Designacao)
            .ToListAsync(ct);

        // Only holdings with no end date (Ate null) count. Keys are FracaoId, so two open holdings
        // for one fraction make ToDictionaryAsync throw.
        var titulares = await _db.Titularidades.AsNoTracking()
            .Where(t => t.Ate == null)
            .Join(_db.Condominos,
                t => t.CondominoId, c => c.Id,
                (t, c) => new { t.FracaoId, c.Id, c.Nome })
            .ToDictionaryAsync(x => x.FracaoId, ct);

        // A fraction without an open holding keeps a null holder id and name.
        var resumo = fracoes.Select(f => titulares.TryGetValue(f.Id, out var titular)
            ? Resumir(f, titular.Id, titular.Nome)
            : Resumir(f)).ToList();
        var soma = resumo.Sum(f => f.Permilagem);

        return new ListaDeFracoes(condominio.Id, condominio.Nome, soma, soma == Permilagem.TotalDoCondominio, resumo);
    }

    internal static FracaoResumo Resumir(Fracao f, Guid? titularId = null, string? titular = null) => new(
        f.Id, f.Designacao, f.Permilagem.Valor, NomeDoTipo(f.Tipo), f.Andar, f.CapitalSeguro, f.Tipo.ToString(),
        titularId, titular);

    /// <summary>
    /// Any enum value not listed here shows as "Outro".
    /// </summary>
    private static string NomeDoTipo(TipoFracao tipo) => tipo switch
    {
        TipoFracao.Habitacao => "Habitação",
        TipoFracao.Comercio => "Comércio",
        TipoFracao.Garagem => "Garagem",
        TipoFracao.Arrecadacao => "Arrecadação",
        _ => "Outro",
    };
}
