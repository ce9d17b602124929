using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.Contas;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.Contas;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Domain.Despesas;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Contas;

/// <summary>
/// O registo das contas de um condomínio: os saldos de cada uma, o extracto de um período e as
/// transferências entre elas.
/// </summary>
public sealed class RegistoDasContas : IContas
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;
    private readonly IRelogio _relogio;

    public RegistoDasContas(NordaFenDbContext db, ICondominioAtual condominioAtual,
        IRelogio relogio)
    {
        _db = db;
        _condominioAtual = condominioAtual;
        _relogio = relogio;
    }

    /// <inheritdoc />
    public async Task<ResumoDasContas> ResumoAsync(CancellationToken ct = default)
    {
        var condominio = await CondominioAsync(ct);
        // lê os movimentos de uma vez, para não fazer uma viagem por conta
        var movimentos = await MovimentosAsync(condominio, ct);

        var saldos = condominio.Contas
            .OrderBy(c => Ordem(c.Tipo))               // pela ordem da interface, não pela dos enumerados
            .Select(c =>
            {
                // Filtered in memory from the single list, so an account with no movements sums to
                // 0.
                var movimentosDaConta = movimentos.Where(m => m.Conta == c.Tipo).ToList();
                var entradas = movimentosDaConta.Sum(m => m.Entrada);
                var saidas = movimentosDaConta.Sum(m => m.Saida);

                // Opening balance 500, entries 200 and exits 50 give 650.
                return new SaldoDaConta(
                    NomeNaApi(c.Tipo),
                    c.Designacao,
                    c.SaldoInicial,
                    entradas,
                    saidas,
                    Saldo: c.SaldoInicial + entradas - saidas);
            })
            .ToList();

        return new ResumoDasContas(
            condominio.DataDeArranque,
            saldos,
            FundoDeReserva: await FundoDeReservaAsync(condominio, ct));
    }

    /// <inheritdoc />
    public async Task<ExtratoDaConta> ExtratoAsync(string conta, DateOnly de, DateOnly ate,
        CancellationToken ct = default)
    {
        // The account name is checked before the dates, so an unknown name is reported even when
        // the period is also wrong.
        var tipo = ContaDe(conta);
        // A period of a single day (de equal to ate) is accepted.
        if (ate < de)
            throw new PedidoInvalido("O fim do período não pode ser antes do início.");

        var condominio = await CondominioAsync(ct);
        var movimentos = (await MovimentosAsync(condominio, ct))
            .Where(m => m.Conta == tipo)
            .ToList();

        // O saldo de partida: o inicial da conta mais tudo o que entrou ou saiu antes do início do período.
        var saldo = condominio.Conta(tipo).SaldoInicial
                       + movimentos.Where(m => m.Data < de).Sum(m => m.Entrada - m.Saida);

        // Kept apart because saldo keeps running through the period's movements and ends up as
        // the final balance.
        var saldoInicial = saldo;
        var movimentosDoExtracto = new List<MovimentoDaConta>();
        foreach (var mov in movimentos.Where(m => m.Data >= de && m.Data <= ate))
        {
            // Running balance after each movement, in the date and Ordem order from
            // MovimentosAsync. Starting at 100, an entry of 50 and then an exit of 30 give 150 and
            // 120.
            saldo += mov.Entrada - mov.Saida;
            movimentosDoExtracto.Add(new MovimentoDaConta(mov.Data, mov.Tipo, mov.Descricao,
                mov.Entrada, mov.Saida, Saldo: saldo, mov.TransferenciaId));
        }

        return new ExtratoDaConta(NomeNaApi(tipo), condominio.Conta(tipo).Designacao,
            de, ate, saldoInicial, movimentosDoExtracto, SaldoFinal: saldo);
    }

    /// <inheritdoc />
    public async Task<ResumoDasContas> TransferirAsync(PedidoDeTransferencia pedido,
        CancellationToken ct = default)
    {
        var condominio = await CondominioAsync(ct);

        // O que havia antes do arranque está nos saldos iniciais; uma transferência anterior seria
        // dinheiro a movimentar duas vezes, e o acerto teria de a contar nas duas contas.
        if (condominio.DataDeArranque is { } arranque && pedido.Data < arranque)
            throw new PedidoInvalido(
                $"A transferência não pode ser anterior ao arranque ({arranque:dd/MM/yyyy}): o que havia antes está nos saldos iniciais.");

        // Compared with the injected clock, so today's date is still allowed.
        if (pedido.Data > _relogio.Hoje)
            throw new PedidoInvalido("A transferência não pode ter data futura.");

        var transferencia = Traducao.Traduzir(() => new TransferenciaEntreContas(
            condominio.Id, pedido.Data, ContaDe(pedido.De), ContaDe(pedido.Para), pedido.Valor,
            pedido.Descricao));

        _db.TransferenciasEntreContas.Add(transferencia);
        // Saved before ResumoAsync, so the balances it reads already include the new transfer.
        await _db.SaveChangesAsync(ct);
        // The transfer is returned only through the updated balances; its id appears in the
        // statement movements.
        return await ResumoAsync(ct); // devolve os saldos já com a transferência no sítio
    }

    /// <inheritdoc />
    public async Task<ResumoDasContas> AnularTransferenciaAsync(Guid transferenciaId,
        CancellationToken ct = default)
    {
        // Called only to fail early when no condominium is chosen or it no longer exists.
        await CondominioAsync(ct);

        var transferencia = await _db.TransferenciasEntreContas
                             .SingleOrDefaultAsync(t => t.Id == transferenciaId, ct)
                         ?? throw new PedidoInvalido("A transferência não existe neste condomínio.");

        // não se apaga: fica anulada e deixa de contar nos saldos
        Traducao.Traduzir(transferencia.Anular);
        await _db.SaveChangesAsync(ct);
        return await ResumoAsync(ct); // devolve os saldos já sem a transferência
    }

    /// <inheritdoc />
    public async Task<ResumoDasContas> DefinirFundoDeReservaNaDoAsync(
        PedidoDeFundoDeReservaNaDo pedido, CancellationToken ct = default)
    {
        // Called only for its checks: a condominium must be chosen and must still exist.
        await CondominioAsync(ct);
        // Loaded again with tracking, because CondominioAsync uses AsNoTracking and changes made
        // to its result would not be saved.
        var condominio = await _db.Condominios.Include(c => c.Contas)
                               .SingleAsync(c => c.Id == _condominioAtual.Id, ct);

        Traducao.Traduzir(() => condominio.DefinirFundoDeReservaNaDoNoArranque(pedido.Valor));
        await _db.SaveChangesAsync(ct);
        return await ResumoAsync(ct);
    }

    /// <summary>
    /// O que do fundo comum de reserva ainda falta passar para a conta do fundo: o valor no arranque
    /// mais o que se cobrou para o fundo, menos o que já lá entrou (líquido) por transferência.
    /// </summary>
    private async Task<FundoDeReservaPorTransferir> FundoDeReservaAsync(
        Condominio condominio, CancellationToken ct)
    {
        // Cancelled payments, opening payments and those dated before the start are left out. Only
        // the allocations to reserve-fund charges are summed, not the whole payment.
        var arranque = condominio.DataDeArranque ?? DateOnly.MinValue;
        var imputadoAoFundo = await _db.Pagamentos
                                    .Where(p => !p.Anulado && !p.DeAbertura && p.Data >= arranque)
                                    .SelectMany(p => p.Imputacoes)
                                    .Join(_db.Encargos,
                                        i => i.EncargoId, e => e.Id,
                                        (i, e) => new { i.Valor, e.Tipo })
                                    .Where(x => x.Tipo == TipoDeEncargo.FundoDeReserva)
                                    .Select(x => x.Valor)
                                    .ToListAsync(ct);
        var recebido = imputadoAoFundo.Sum();

        var transferenciasDoFundo = await _db.TransferenciasEntreContas
                           .AsNoTracking()
                           .Where(t => !t.Anulada && (t.Para == TipoDeConta.FundoComumDeReserva
                               || t.De == TipoDeConta.FundoComumDeReserva))
                           .ToListAsync(ct);
        // Net amount into the fund account: a transfer into it adds, a transfer out of it
        // subtracts. With 300 in and 100 out the net is 200.
        var transferido = transferenciasDoFundo.Sum(t => t.Para == TipoDeConta.FundoComumDeReserva
            ? t.Valor
            : -t.Valor); // as anuladas já ficaram de fora

        var partida = condominio.FundoDeReservaNaDoNoArranque;
        // Starting at 1000, with 250 collected and 200 already moved in, 1050 is still to move.
        return new FundoDeReservaPorTransferir(partida, recebido, transferido,
            PorTransferir: partida + recebido - transferido);
    }

    /// <summary>
    /// Os movimentos de todas as contas desde o arranque: os pagamentos recebidos, as transferências
    /// (uma saída numa conta e uma entrada noutra) e as despesas pagas, por data.
    /// </summary>
    private async Task<List<Movimento>> MovimentosAsync(Condominio condominio, CancellationToken ct)
    {
        // Without a start date the lower bound is DateOnly.MinValue, so every non-cancelled
        // payment and paid expense counts, whatever its date.
        var arranque = condominio.DataDeArranque ?? DateOnly.MinValue;
        var movimentos = new List<Movimento>();

        var pagamentos = await _db.Pagamentos
                             .AsNoTracking()
                             .Where(p => !p.Anulado && !p.DeAbertura && p.Data >= arranque)
                             .Join(_db.Fracoes,
                                 p => p.FracaoId, f => f.Id,
                                 (p, f) => new { p, f.Designacao })
                             .ToListAsync(ct);
        foreach (var r in pagamentos.OrderBy(r => r.p.Data).ThenBy(r => r.p.NumeroDoRecibo))
        {
            var p = r.p;
            // With no receipt the payer's name is left out of the description.
            var descricao = p.Recibo is null
                ? $"Pagamento — Fracção {r.Designacao}"
                : $"Recibo {p.Recibo} — Fracção {r.Designacao}" + (p.NomeDoPagador is null ? "" : $" — {p.NomeDoPagador}");
            movimentos.Add(new Movimento(p.Data, 0,
                p.Conta, p.Recibo is null ? "Pagamento" : "Recibo",
                descricao, p.Valor, 0m,
                null));
        }

        var transferencias = await _db.TransferenciasEntreContas
                                 .AsNoTracking()
                                 .Where(t => !t.Anulada)
                                 .ToListAsync(ct);
        // Each transfer becomes two movements with the same Ordem and id: an entry in Para and an
        // exit in De. The total across all accounts stays unchanged.
        foreach (var t in transferencias)
        {
            var descricao = t.Descricao is null ? "" : $" — {t.Descricao}";
            movimentos.Add(new Movimento(t.Data, 1,
                t.Para, "Transferencia", $"Transferência de {Conta.NomeDe(t.De)}{descricao}",
                t.Valor, 0m, t.Id));
            movimentos.Add(new Movimento(t.Data, 1,
                t.De, "Transferencia", $"Transferência para {Conta.NomeDe(t.Para)}{descricao}",
                0m, t.Valor, t.Id));
        }

        var despesas = await _db.Despesas
                           .AsNoTracking()
                           .Where(d => d.Paga && !d.Anulada
                               && d.DataDePagamento >= arranque)
                           .Join(_db.Fornecedores,
                               d => d.FornecedorId, f => f.Id,
                               (d, f) => new { d, f.Nome })
                           .ToListAsync(ct);
        foreach (var r in despesas)
        {
            var d = r.d;
            var documento = d.Documento is null ? "" : $" ({d.Documento})";
            // An expense with no payment account counts against DepositosAOrdem.
            movimentos.Add(new Movimento(d.DataDePagamento!.Value, 2,
                d.ContaDePagamento ?? TipoDeConta.DepositosAOrdem,
                        "Despesa", $"{r.Nome} — {d.Descricao}{documento}",
                0m, d.Valor, null));
        }

        // OrderBy is stable, so on the same date payments (0) come before transfers (1) and
        // expenses (2). Within each of these, the order they were added is kept, which puts
        // payments in receipt-number order.
        return movimentos
               .OrderBy(m => m.Data)
               .ThenBy(m => m.Ordem)
               .ToList();
    }

    private async Task<Condominio> CondominioAsync(CancellationToken ct)
    {
        // Guid.Empty means no condominium has been chosen.
        if (_condominioAtual.Id == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");

        return await _db.Condominios.AsNoTracking()
                   .Include(c => c.Contas)
                   .SingleOrDefaultAsync(c => c.Id == _condominioAtual.Id, ct)
               ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");
    }

    /// <summary>A ordem em que as contas se mostram: depósitos à ordem, caixa e, por fim, as restantes.</summary>
    private static int Ordem(TipoDeConta tipo) => tipo switch
    {
        TipoDeConta.DepositosAOrdem => 0,
        TipoDeConta.Caixa => 1,
        _ => 2,
    };

    /// <summary>O nome pelo qual a API e o contrato conhecem cada conta.</summary>
    private static string NomeNaApi(TipoDeConta tipo) => tipo switch
    {
        TipoDeConta.DepositosAOrdem => "DepositosAOrdem",
        TipoDeConta.FundoComumDeReserva => "FundoComumDeReserva",
        _ => "Caixa",
    };

    /// <summary>
    /// The reverse of NomeNaApi: "Caixa" is the name of the Caixa account. Any other text,
    /// including a different letter case, is rejected.
    /// </summary>
    private static TipoDeConta ContaDe(string conta) => conta switch
    {
        "DepositosAOrdem" => TipoDeConta.DepositosAOrdem,
        "FundoComumDeReserva" => TipoDeConta.FundoComumDeReserva,
        "Caixa" => TipoDeConta.Caixa,
        _ => throw new PedidoInvalido($"Conta desconhecida: '{conta}'."),
    };

    /// <summary>Um movimento numa conta, vindo de um pagamento, de uma transferência ou de uma despesa.</summary>
    private sealed record Movimento(
        DateOnly Data,
        int Ordem,
        TipoDeConta Conta,
        string Tipo,
        string Descricao,
        decimal Entrada,
        decimal Saida,
        Guid? TransferenciaId);
}
