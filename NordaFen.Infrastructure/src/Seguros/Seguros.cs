/*
 * Lists, previews, issues and cancels the yearly insurance records of the chosen condominium.
 * Previews and issuing load the condominium with its fractions and hand the split to SeguroAnual;
 * issuing then stores the record and its charges with one SaveChangesAsync. Cancelling loads the
 * record and its charges as tracked entities, so the changes Anular makes are what gets saved.
 * Results are built by DescreverAsync, which adds how much has been paid.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Seguros;
using NordaFen.Contracts.Seguros;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Seguros;

public sealed class Seguros : ISeguros
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;
    private readonly IRelogio _relogio;

    public Seguros(NordaFenDbContext db, ICondominioAtual condominioAtual, IRelogio relogio)
    {
        _db = db;
        _condominioAtual = condominioAtual;
        _relogio = relogio;
    }

    public async Task<IReadOnlyList<SeguroEmitido>> ListarAsync(CancellationToken ct = default)
    {
        // With no condominium chosen, listing returns an empty list, while the other operations
        // throw.
        if (_condominioAtual.Id == Guid.Empty) return [];

        // Newest year first; within a year false sorts before true, so the active record comes
        // before any cancelled ones.
        var seguros = await _db.SegurosAnuais.AsNoTracking()
            .OrderByDescending(s => s.Ano).ThenBy(s => s.Anulado)
            .ToListAsync(ct);
        return await DescreverAsync(seguros, ct);
    }

    public async Task<PrevisaoDoSeguro> PreverAsync(PedidoDePrevisaoDoSeguro pedido, CancellationToken ct = default)
    {
        var condominio = await ComFracoesAsync(ct);
        var partes = Traducao.Traduzir(() => SeguroAnual.Repartir(condominio, pedido.ValorTotal));

        return new PrevisaoDoSeguro(
            partes.Sum(p => p.Valor),
            partes.Sum(p => p.Fracao.CapitalSeguro!.Value),
            partes
                .OrderBy(p => p.Fracao.Designacao, StringComparer.Ordinal)
                .Select(p => new ParteDoSeguro(p.Fracao.Id, p.Fracao.Designacao, p.Fracao.CapitalSeguro!.Value, p.Valor)).ToList());
    }

    public async Task<SeguroEmitido> EmitirAsync(PedidoDeSeguro pedido, CancellationToken ct = default)
    {
        var condominio = await ComFracoesAsync(ct);

        // Only one active record per year; cancelled ones are ignored, so a year can be issued
        // again after cancelling it.
        if (await _db.SegurosAnuais.AnyAsync(s => s.Ano == pedido.Ano && !s.Anulado, ct))
            throw new PedidoEmConflito($"O seguro de {pedido.Ano} já foi lançado. Para o corrigir, anule-o primeiro.");

        var resultado = Traducao.Traduzir(() => SeguroAnual.Emitir(
            condominio, pedido.Ano, pedido.ValorTotal, _relogio.Hoje, pedido.DataDeVencimento));

        // The record and its charges go in the same SaveChangesAsync, so they are written
        // together.
        _db.SegurosAnuais.Add(resultado.Seguro);
        _db.Encargos.AddRange(resultado.Encargos);
        await _db.SaveChangesAsync(ct);
        return (await DescreverAsync([resultado.Seguro], ct))[0];
    }

    public async Task<SeguroEmitido> AnularAsync(Guid seguroId, CancellationToken ct = default)
    {
        CondominioOuLevanta();
        // Loaded without AsNoTracking, because the SaveChangesAsync call below must see what
        // Anular changes on the record and on the charges.
        var seguro = await _db.SegurosAnuais.SingleOrDefaultAsync(s => s.Id == seguroId, ct)
            ?? throw new PedidoInvalido("O seguro não existe neste condomínio.");
        var encargos = await _db.Encargos.Where(e => e.SeguroId == seguroId).ToListAsync(ct);

        Traducao.Traduzir(() => seguro.Anular(encargos));
        await _db.SaveChangesAsync(ct);
        return (await DescreverAsync([seguro], ct))[0];
    }

    private async Task<IReadOnlyList<SeguroEmitido>> DescreverAsync(IReadOnlyList<SeguroAnual> seguros, CancellationToken ct)
    {
        var ids = seguros.Select(s => s.Id).ToList();

        // O que se pagou do seguro é a soma do que as suas parcelas pagaram.
        var pagos = await _db.Encargos.AsNoTracking()
            .Where(e => e.SeguroId != null && ids.Contains(e.SeguroId.Value))
            .GroupBy(e => e.SeguroId!.Value)
            .Select(g => new { SeguroId = g.Key, Pago = g.Sum(e => e.ValorLiquidado) })
            .ToDictionaryAsync(x => x.SeguroId, x => x.Pago, ct);

        return seguros.Select(s => new SeguroEmitido(s.Id, s.Ano, s.ValorTotal, s.DataDeEmissao,
            s.DataDeVencimento, s.NumeroDeEncargos, pagos.GetValueOrDefault(s.Id), s.Anulado)).ToList();
    }

    private async Task<Condominio> ComFracoesAsync(CancellationToken ct)
    {
        var condominioId = CondominioOuLevanta();
        // Not tracked: the condominium is only read for the split, so saving never writes it back.
        return await _db.Condominios.AsNoTracking().Include(c => c.Fracoes)
                   .SingleOrDefaultAsync(c => c.Id == condominioId, ct)
               ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");
    }

    /// <summary>
    /// Guid.Empty is what marks that no condominium has been chosen.
    /// </summary>
    private Guid CondominioOuLevanta() => _condominioAtual.Id == Guid.Empty
        ? throw new PedidoInvalido("Não há condomínio escolhido.")
        : _condominioAtual.Id;
}
