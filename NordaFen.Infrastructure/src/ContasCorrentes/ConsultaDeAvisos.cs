/*
 * Builds collection notices for one unit or for every unit billed in an issue. Both public methods
 * first resolve the selected condominium and the issue through CondominioEEmissaoAsync, then load
 * non-cancelled charges. They hand each unit's charges to Aviso, which separates this issue's
 * lines from earlier unpaid debt. The batch method reads all charges once and groups them by unit
 * instead of querying per unit.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.ContasCorrentes;

/// <summary>
/// O aviso de cobrança de cada fracção numa emissão: os encargos da emissão, o que deles já
/// foi pago, a dívida de antes que ainda está por pagar, e o total a pagar.
/// </summary>
public sealed class ConsultaDeAvisos : IConsultaDeAvisos
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public ConsultaDeAvisos(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    public async Task<AvisoDeCobranca> DoFracaoAsync(Guid emissaoId, Guid fracaoId, CancellationToken ct = default)
    {
        var (condominio, emissao) = await CondominioEEmissaoAsync(emissaoId, ct);

        // A unit with no charges in this issue still gets a notice here: it has no lines and shows
        // only earlier debt.
        var fracao = await _db.Fracoes.AsNoTracking().SingleOrDefaultAsync(f => f.Id == fracaoId, ct)
            ?? throw new PedidoInvalido("A fracção não existe neste condomínio.");

        var encargos = await _db.Encargos.AsNoTracking()
            .Where(e => e.FracaoId == fracaoId && !e.Anulado)
            .ToListAsync(ct);

        return Aviso(condominio, emissao, fracao, encargos);
    }

    public async Task<LoteDeAvisos> DaEmissaoAsync(Guid emissaoId, CancellationToken ct = default)
    {
        var (condominio, emissao) = await CondominioEEmissaoAsync(emissaoId, ct);

        // A lookup returns an empty sequence for a missing key, so units with no charges index it
        // without error and are then filtered out below.
        var encargos = (await _db.Encargos.AsNoTracking().Where(e => !e.Anulado).ToListAsync(ct))
            .ToLookup(e => e.FracaoId);

        // Um aviso por cada fracção que a emissão cobrou, pela ordem da designação.
        var fracoes = (await _db.Fracoes.AsNoTracking().ToListAsync(ct))
            .Where(f => encargos[f.Id].Any(e => e.EmissaoId == emissao.Id))
            .OrderBy(f => f.Designacao, StringComparer.Ordinal);

        // Ordinal ordering compares characters, not numbers, so "B10" comes before "B2".
        return new LoteDeAvisos([.. fracoes.Select(f => Aviso(condominio, emissao, f, encargos[f.Id]))]);
    }

    private async Task<(Condominio Condominio, EmissaoDeQuotas Emissao)> CondominioEEmissaoAsync(
        Guid emissaoId, CancellationToken ct)
    {
        // Guid.Empty means no condominium is selected. The check runs before any query, so nothing
        // is read without one.
        if (_condominioAtual.Id == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");

        var condominio = await _db.Condominios.AsNoTracking()
            .SingleOrDefaultAsync(c => c.Id == _condominioAtual.Id, ct)
            ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");

        var emissao = await _db.EmissoesDeQuotas.AsNoTracking()
            .SingleOrDefaultAsync(e => e.Id == emissaoId, ct)
            ?? throw new PedidoInvalido("A emissão não existe neste condomínio.");

        return (condominio, emissao);
    }

    /// <summary>
    /// Os encargos da emissão fazem as linhas; os emitidos antes dela e ainda por liquidar são
    /// a dívida anterior.
    /// </summary>
    private static AvisoDeCobranca Aviso(Condominio condominio, EmissaoDeQuotas emissao, Fracao fracao,
        IEnumerable<Encargo> encargosDaFracao)
    {
        // OrderBy is stable, so charges of the same type keep the order they were loaded in.
        var daEmissao = encargosDaFracao
            .Where(e => e.EmissaoId == emissao.Id)
            .OrderBy(e => e.Tipo) // a quota antes do fundo de reserva
            .ToList();
        // Only charges dated strictly before this issue's date count. A charge from another issue
        // on the same day, or a later one, is left out of both the lines and the debt.
        var dividaAnterior = encargosDaFracao
            .Where(e => e.EmissaoId != emissao.Id && e.DataDeEmissao < emissao.DataDeEmissao)
            .Sum(e => e.PorLiquidar);

        // The total is this issue's outstanding amount plus earlier debt. For example, if this
        // issue's lines have 35 still outstanding and earlier debt is 30, the notice asks for 65.
        return new AvisoDeCobranca(
            condominio.Nome,
            condominio.Morada,
            condominio.Nif?.ToString(),
            condominio.Iban?.Formatado,
            fracao.Designacao,
            fracao.Permilagem.Valor,
            emissao.Periodo.ToString(),
            emissao.DataDeEmissao,
            emissao.DataDeVencimento,
            [.. daEmissao.Select(e => new LinhaDoAviso(e.Descricao, e.Valor))],
            daEmissao.Sum(e => e.Valor),
            daEmissao.Sum(e => e.ValorLiquidado),
            dividaAnterior,
            daEmissao.Sum(e => e.PorLiquidar) + dividaAnterior);
    }
}
