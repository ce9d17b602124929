/*
 * Emits a month's quotas for the currently chosen condominium and lists past emissions.
 * EmitirAsync checks the condominium and the period, and refuses a month that already has an
 * emission. It then reads the condominium's regime to pick the fixed-value path or the budget
 * path, and stores the emission and its charges with a single SaveChangesAsync. Finally it builds
 * the per-fraction quota table from the charges it just created. Domain argument errors become
 * PedidoInvalido, and a repeated month becomes PedidoEmConflito, whether it is found by the early
 * check or by the unique index.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Domain.Orcamentos;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.ContasCorrentes;

public sealed class EmissorDeQuotas : IEmissorDeQuotas
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public EmissorDeQuotas(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    public async Task<RespostaDaEmissao> EmitirAsync(
        PedidoDeEmissaoDeQuotas pedido, CancellationToken ct = default)
    {
        // Guid.Empty means no condominium is chosen, so the request fails before any query runs.
        var condominioId = _condominioAtual.Id;
        if (condominioId == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");

        PeriodoMensal periodo;
        try { periodo = new PeriodoMensal(pedido.Ano, pedido.Mes); }
        catch (ArgumentOutOfRangeException e)
        {
            // .NET appends " (Parameter 'name')" to argument exception messages, so keeping only
            // the part before it turns "text (Parameter 'mes')" into "text".
            throw new PedidoInvalido(e.Message.Split(" (Parameter", StringSplitOptions.None)[0]);
        }

        // Quotas de um mês já emitido não se emitem em cima: anula-se a emissão e volta-se a
        // emitir. Esta verificação vale para os dois regimes.
        var jaEmitida = await _db.EmissoesDeQuotas.AnyAsync(
            e => e.Ano == periodo.Ano && e.Mes == periodo.Mes, ct);
        // This check cannot see another session inserting the same month concurrently; the
        // unique-index catch around SaveChangesAsync covers that race.
        if (jaEmitida)
            throw new PedidoEmConflito(
                $"As quotas de {periodo} já foram emitidas. Para as substituir é preciso "
                + "anular a emissão anterior primeiro.");

        // O regime do próprio condomínio decide como se calculam as quotas; o pedido não o traz.
        var regime = await _db.Condominios
            .Where(c => c.Id == condominioId)
            .Select(c => (RegimeDeQuotas?)c.Regime)
            .SingleOrDefaultAsync(ct)
            ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");

        // Any regime other than ValorFixo goes through the budget path.
        var resultado = regime == RegimeDeQuotas.ValorFixo
            ? await EmitirValorFixoAsync(condominioId, periodo, pedido.DataDeVencimento, ct)
            : await EmitirPeloOrcamentoAsync(condominioId, periodo, pedido.DataDeVencimento, ct);

        // The emission and all its charges are saved by one SaveChangesAsync call, so either both
        // are stored or neither is.
        _db.EmissoesDeQuotas.Add(resultado.Emissao);
        _db.Encargos.AddRange(resultado.Encargos);
        try
        {
            await _db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException e) when (ChocaComOIndiceUnico(e))
        {
            // O índice único apanha duas sessões a emitir o mesmo mês ao mesmo tempo.
            throw new PedidoEmConflito($"As quotas de {periodo} acabaram de ser emitidas por outra sessão.");
        }

        // O quadro de quotas sai pela ordem da designação das frações.
        var fracoes = await _db.Fracoes
            .AsNoTracking()
            .Select(f => new { f.Id, f.Designacao, f.Permilagem })
            .ToListAsync(ct);

        // Ordinal ordering compares character codes, so "10" sorts before "2" and upper case
        // before lower case.
        var quotas = fracoes
            .OrderBy(f => f.Designacao, StringComparer.Ordinal)
            .Select(f => new QuotaEmitida(
                f.Id,
                f.Designacao,
                f.Permilagem.Valor,
                Somar(resultado.Encargos, f.Id, TipoDeEncargo.QuotaOrdinaria),
                Somar(resultado.Encargos, f.Id, TipoDeEncargo.FundoDeReserva)))
            .ToList();

        return new RespostaDaEmissao(
            resultado.Emissao.Id,
            periodo.ToString(),
            resultado.Emissao.DataDeEmissao,
            resultado.Emissao.DataDeVencimento,
            resultado.Emissao.OrcamentoMensal,
            resultado.Emissao.TotalFundoDeReserva,
            resultado.Emissao.TotalEmitido,
            resultado.Emissao.NumeroDeEncargos,
            quotas);
    }

    private async Task<ResultadoDaEmissao> EmitirValorFixoAsync(
        Guid condominioId, PeriodoMensal periodo, DateOnly vencimento, CancellationToken ct)
    {
        // The regime lookup in EmitirAsync has already found this condominium, which is why
        // SingleAsync is used here without a fallback.
        var condominio = await _db.Condominios
            .Include(c => c.Fracoes)
            .Include(c => c.ValoresDeQuota)
            .SingleAsync(c => c.Id == condominioId, ct);

        // Quotas e fundo de reserva já lançados para este mês, e não anulados, não se lançam
        // outra vez.
        var jaCobrados = await _db.Encargos.AsNoTracking()
            .Where(e => !e.Anulado && e.Ano == periodo.Ano && e.Mes == periodo.Mes
                && (e.Tipo == TipoDeEncargo.QuotaOrdinaria || e.Tipo == TipoDeEncargo.FundoDeReserva))
            .Select(e => new { e.FracaoId, e.Tipo })
            .ToListAsync(ct);

        // The anonymous pairs become (FracaoId, Tipo) tuples, which is the list shape
        // EmitirValorFixo takes.
        return Traducao.Traduzir(() => EmissaoDeQuotas.EmitirValorFixo(
            condominio, periodo, vencimento,
            jaCobrados.Select(e => (e.FracaoId, e.Tipo)).ToList()));
    }

    private async Task<ResultadoDaEmissao> EmitirPeloOrcamentoAsync(
        Guid condominioId, PeriodoMensal periodo, DateOnly vencimento, CancellationToken ct)
    {
        // The budget is only read here, never saved, so it is loaded untracked; it is matched by
        // year alone.
        var orcamento = await _db.Orcamentos
            .AsNoTracking()
            .Include(o => o.Rubricas)
            .SingleOrDefaultAsync(o => o.Ano == periodo.Ano, ct)
            ?? throw new PedidoInvalido($"Não há orçamento para {periodo.Ano}. Crie-o e aprove-o antes de emitir quotas.");

        // As quotas só saem de um orçamento aprovado.
        if (!orcamento.Aprovado)
            throw new PedidoInvalido($"O orçamento de {periodo.Ano} ainda está em rascunho. "
                + "As quotas só saem de um orçamento aprovado em assembleia.");

        var condominio = await _db.Condominios
            .Include(c => c.Fracoes)
            .SingleOrDefaultAsync(c => c.Id == condominioId, ct)
            ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");

        // ValorDoMes runs inside the try, so its exceptions are translated as well as those of
        // Emitir.
        try
        {
            return EmissaoDeQuotas.Emitir(condominio, periodo, orcamento.ValorDoMes(periodo.Mes), vencimento);
        }
        catch (ArgumentOutOfRangeException)
        {
            // O orçamento não tem valor para este mês: não há quota para repartir.
            throw new PedidoInvalido($"O orçamento de {periodo.Ano} não tem valor para repartir.");
        }
        catch (ArgumentException e)
        {
            // ArgumentOutOfRangeException derives from ArgumentException, so it must be caught
            // first; in the reverse order this general handler would swallow the month-specific
            // message.
            throw new PedidoInvalido(e.Message.Split(" (Parameter", StringSplitOptions.None)[0]);
        }
        catch (InvalidOperationException e)
        {
            // InvalidOperationException messages carry no parameter suffix, so they pass through
            // unchanged.
            throw new PedidoInvalido(e.Message);
        }
    }

    public async Task<IReadOnlyList<EmissaoRegistada>> ListarAsync(CancellationToken ct = default)
    {
        // With no condominium chosen, listing returns an empty list instead of failing as
        // EmitirAsync does.
        if (_condominioAtual.Id == Guid.Empty)
            return Array.Empty<EmissaoRegistada>();

        // The projection runs after ToListAsync, so e.Periodo.ToString() executes in memory rather
        // than being translated to SQL.
        return (await _db.EmissoesDeQuotas
                .AsNoTracking()
                .OrderByDescending(e => e.Ano)
                .ThenByDescending(e => e.Mes)
                .ToListAsync(ct))
            .Select(e => new EmissaoRegistada(
                e.Id, e.Periodo.ToString(), e.DataDeEmissao, e.DataDeVencimento,
                e.TotalEmitido, e.NumeroDeEncargos))
            .ToList();
    }

    /// <summary>
    /// A fraction with no charge of the given type gets 0, because Sum over an empty sequence
    /// returns zero.
    /// </summary>
    private static decimal Somar(IReadOnlyList<Encargo> encargos, Guid fracaoId, TipoDeEncargo tipo)
        => encargos.Where(e => e.FracaoId == fracaoId && e.Tipo == tipo).Sum(e => e.Valor);

    private static bool ChocaComOIndiceUnico(DbUpdateException erro)
        => ErrosDaBase.ChocaComOIndiceUnico(erro);
}
