using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.ContasCorrentes;

/// <summary>
/// A conta corrente de cada fracção, lida dos encargos e dos pagamentos: o que se debitou, o
/// que se recebeu, o saldo que fica e o que dele já venceu.
///
/// <para>
/// Os encargos e os pagamentos anulados não contam. O perdão de uma dívida entra como
/// crédito, na data em que se perdoou. O saldo positivo é dívida; o negativo, dinheiro a
/// favor da fracção.
/// </para>
/// </summary>
public sealed class ConsultaDeContasCorrentes : IConsultaDeContasCorrentes
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;
    private readonly IRelogio _relogio;

    public ConsultaDeContasCorrentes(NordaFenDbContext db, ICondominioAtual condominioAtual, IRelogio relogio)
    {
        _db = db;
        _condominioAtual = condominioAtual;
        _relogio = relogio;
    }

    /// <summary>O nome com que cada tipo de encargo se mostra.</summary>
    public static string NomeDoTipo(TipoDeEncargo tipo) => tipo switch
    {
        TipoDeEncargo.QuotaOrdinaria => "Quota",
        TipoDeEncargo.FundoDeReserva => "Fundo de reserva",
        TipoDeEncargo.QuotaExtraordinaria => "Quota extraordinária",
        TipoDeEncargo.Juros => "Juros",
        TipoDeEncargo.Seguro => "Seguro",
        _ => "Outro",
    };

    /// <summary>
    /// Uma fracção que não é do condomínio escolhido não se encontra: dá <c>null</c>, como uma
    /// que não existe.
    /// </summary>
    public async Task<ExtratoDaFracao?> ExtratoAsync(Guid fracaoId, CancellationToken ct = default)
    {
        var fracao = await _db.Fracoes.AsNoTracking()
            .Where(f => f.Id == fracaoId)
            .Select(f => new { f.Id, f.Designacao, f.Permilagem })
            .SingleOrDefaultAsync(ct);
        if (fracao is null)
            return null;

        var encargos = await _db.Encargos.AsNoTracking()
            .Where(e => e.FracaoId == fracaoId && !e.Anulado)
            .ToListAsync(ct);
        var pagamentos = await _db.Pagamentos.AsNoTracking()
            .Include(p => p.Imputacoes)
            .Where(p => p.FracaoId == fracaoId && !p.Anulado)
            .ToListAsync(ct);

        var hoje = _relogio.Hoje;

        // Cada movimento com a sua ordem no dia: os débitos antes dos créditos, e a quota antes
        // do fundo de reserva antes do resto.
        var movimentos = encargos
            .Select(e => (Ordem: (0, (int)e.Tipo), Data: e.DataDeEmissao, Tipo: NomeDoTipo(e.Tipo),
                e.Descricao, Debito: e.Valor, Credito: 0m, EmAtraso: e.EstaEmAtraso(hoje)))
            .Concat(encargos.Where(e => e.Perdoado).Select(e => (Ordem: (1, 0), Data: e.PerdoadoEm!.Value,
                Tipo: "Perdão", Descricao: $"{e.Descricao}: {e.MotivoDoPerdao}", Debito: 0m, Credito: e.ValorPerdoado,
                EmAtraso: false)))
            .Concat(pagamentos.Select(p => (Ordem: (2, 0), p.Data, Tipo: "Pagamento",
                Descricao: p.Recibo is { } recibo ? $"Recibo {recibo}" : p.Referencia ?? "Pagamento",
                Debito: 0m, Credito: p.Valor, EmAtraso: false)))
            .OrderBy(m => m.Data)
            .ThenBy(m => m.Ordem)
            .ToList();

        // O saldo de cada linha é o acumulado depois dela.
        var saldo = 0m;
        var linhas = new List<LinhaDeExtrato>(movimentos.Count);
        foreach (var m in movimentos)
        {
            saldo += m.Debito - m.Credito;
            linhas.Add(new LinhaDeExtrato(m.Data, m.Tipo, m.Descricao, m.Debito, m.Credito, saldo, m.EmAtraso));
        }

        var totalDebitado = movimentos.Sum(m => m.Debito);
        var totalCreditado = movimentos.Sum(m => m.Credito);

        return new ExtratoDaFracao(
            fracao.Id,
            fracao.Designacao,
            fracao.Permilagem.Valor,
            totalDebitado,
            totalCreditado,
            totalDebitado - totalCreditado,
            EmAtraso(encargos, hoje),
            pagamentos.Sum(p => p.PorImputar),
            linhas);
    }

    public async Task<ResumoDeContasCorrentes> ResumoAsync(CancellationToken ct = default)
    {
        if (_condominioAtual.Id == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");

        var condominio = await _db.Condominios.AsNoTracking()
            .Where(c => c.Id == _condominioAtual.Id)
            .Select(c => c.Nome)
            .SingleOrDefaultAsync(ct)
            ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");

        var fracoes = await _db.Fracoes.AsNoTracking()
            .Select(f => new { f.Id, f.Designacao, f.Permilagem })
            .ToListAsync(ct);
        var encargos = (await _db.Encargos.AsNoTracking().Where(e => !e.Anulado).ToListAsync(ct))
            .ToLookup(e => e.FracaoId);
        var recebido = (await _db.Pagamentos.AsNoTracking()
                .Where(p => !p.Anulado)
                .Select(p => new { p.FracaoId, p.Valor })
                .ToListAsync(ct))
            .ToLookup(p => p.FracaoId, p => p.Valor);

        var hoje = _relogio.Hoje;

        // O saldo de cada fracção é o do seu extracto: o devido menos o recebido.
        var saldos = fracoes
            .OrderBy(f => f.Designacao, StringComparer.Ordinal)
            .Select(f => new SaldoDaFracao(
                f.Id,
                f.Designacao,
                f.Permilagem.Valor,
                encargos[f.Id].Sum(e => e.ValorDevido) - recebido[f.Id].Sum(),
                EmAtraso(encargos[f.Id], hoje)))
            .ToList();

        // Só as fracções devedoras somam à dívida: o crédito de uma não esconde a dívida de outra.
        return new ResumoDeContasCorrentes(
            _condominioAtual.Id,
            condominio,
            saldos.Where(s => s.Saldo > 0).Sum(s => s.Saldo),
            saldos.Sum(s => s.EmAtraso),
            saldos);
    }

    /// <summary>O que está por liquidar dos encargos já vencidos.</summary>
    private static decimal EmAtraso(IEnumerable<Encargo> encargos, DateOnly hoje) =>
        encargos.Where(e => e.EstaEmAtraso(hoje)).Sum(e => e.PorLiquidar);
}
