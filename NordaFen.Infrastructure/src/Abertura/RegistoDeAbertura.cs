/*
 * Reads and records the opening state of the currently chosen condominium: bank balances at
 * startup, debts that existed before it, and months a fraction had already paid. Every mutation
 * first requires a chosen condominium, loads the rows it needs, builds or changes domain objects
 * inside Traducao.Traduzir and saves once. It then re-reads what it saved through DescreverAsync
 * or MesesPagosAsync. Those two helpers join charges or payments to their fraction's designation
 * in the database and sort the result in memory. The returned shape therefore matches what
 * DoCondominioAsync lists.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Abertura;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.Abertura;
using NordaFen.Contracts.Condominios;
using NordaFen.Domain.Comum;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Domain.Condominios;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.ContasCorrentes;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Abertura;

/// <summary>
/// A “seção de abertura”: contas bancárias do arranque, dívidas antigas e meses já pagos.
///
/// As dívidas antigas são encargos de abertura da fracção; os meses já pagos são um
/// pagamento de abertura, com as quotas desses meses imputadas a ele.
/// </summary>
public sealed class RegistoDeAbertura : IAbertura
{
    /// <summary>Um pedido de mais de dez anos é engano de digitação, não um arranque.</summary>
    private const int MaximoDeMeses = 120;

    private readonly NordaFenDbContext _db;
    /// <summary>
    /// An Id equal to Guid.Empty means no condominium is chosen; CondominioOuLevanta and
    /// DoCondominioAsync both test for it.
    /// </summary>
    private readonly ICondominioAtual _condominioAtual;

    public RegistoDeAbertura(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    /// <summary>
    /// Tudo o que está registado como abertura.
    /// </summary>
    public async Task<AberturaDoCondominio?> DoCondominioAsync(CancellationToken ct = default)
    {
        // Unlike the mutations, reading with no condominium chosen yields null rather than an
        // exception.
        if (_condominioAtual.Id == Guid.Empty)
            return null;

        // Accounts and quota values are loaded in the same query, so the vigências and balances
        // below need no further round trips.
        var condominio = await _db.Condominios.AsNoTracking()
            .Include(c => c.Contas)
            .Include(c => c.ValoresDeQuota)
            .SingleOrDefaultAsync(c => c.Id == _condominioAtual.Id, ct);
        if (condominio is null)
            return null;

        // Only opening charges that are not annulled count as debts.
        var dividas = await DescreverAsync(
            _db.Encargos.Where(e => e.DeAbertura && !e.Anulado), ct);

        // TotalEmDivida adds what is still owed on each debt, Valor minus ValorPago, so a 50.00
        // debt with 20.00 paid adds 30.00.
        return new AberturaDoCondominio(
            DataDeArranque: condominio.DataDeArranque,
            Vigencias: [.. condominio.ValoresDeQuota.Select(v =>
                new VigenciaDeQuota(v.Desde, v.Quota, v.FundoDeReserva, v.TotalMensal))],
            Saldos: [.. condominio.Contas.OrderBy(c => c.Tipo).Select(c =>
                new SaldoDeAbertura(c.Designacao, c.SaldoInicial))],
            Dividas: dividas,
            TotalEmDivida: dividas.Sum(d => d.Valor - d.ValorPago),
            MesesPagos: await MesesPagosAsync(
                _db.Pagamentos.Where(p => p.DeAbertura && !p.Anulado), ct));
    }

    /// <summary>
    /// Regista, numa fracção, meses do arranque em diante já pagos, com um recibo só.
    ///
    /// As quotas desses meses ficam como nasceriam num recibo normal: uma 'Quota' e
    /// outra 'FundoDeReserva' por mês, com o valor que ESSE mês tinha na vigência
    /// (<c>ValorDeQuota.QuotaNoDia</c>). Ficam liquidadas pelo pagamento de abertura.
    ///
    /// Os meses já pagos na fracção são recusados; os que já tinham encargo por
    /// liquidar são quitados no mesmo recibo.
    /// </summary>
    public async Task<MesesPagosAntesDoArranque> AcrescentarMesesPagosAsync(
        PedidoDeMesesPagos pedido, CancellationToken ct = default)
    {
        // Throws when no condominium is chosen; the returned id scopes the condominium lookup
        // below.
        var condominioId = CondominioOuLevanta();

        var condominio = await _db.Condominios.AsNoTracking()
            .Include(c => c.ValoresDeQuota)
            .SingleOrDefaultAsync(c => c.Id == condominioId, ct)
            ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");

        // The pattern binds arranque only when a startup date is set.
        if (condominio.DataDeArranque is not { } arranque)
            throw new PedidoInvalido("O condomínio não tem data de arranque.");

        var fracao = await _db.Fracoes.AsNoTracking()
            .SingleOrDefaultAsync(f => f.Id == pedido.FracaoId, ct)
            ?? throw new PedidoInvalido("A fracção não existe neste condomínio.");

        var de = Traducao.Traduzir(() => new PeriodoMensal(pedido.DeAno, pedido.DeMes));
        var ate = Traducao.Traduzir(() => new PeriodoMensal(pedido.AteAno, pedido.AteMes));
        if (ate.CompareTo(de) < 0)
            throw new PedidoInvalido($"O último mês ({ate}) é anterior ao primeiro ({de}).");
        // The comparison is by month, through PeriodoMensal.De(arranque), so the startup month
        // itself is accepted even when startup falls mid-month.
        if (de.CompareTo(PeriodoMensal.De(arranque)) < 0)
            throw new PedidoInvalido(
                $"{de} é anterior ao arranque. Aqui registam-se os meses do arranque em diante pagos antes dele.");

        // Builds the inclusive month list; for example, November 2023 to February 2024 gives four
        // months. The check throws as soon as a 25th month is added.
        var meses = new List<PeriodoMensal>();
        for (var m = de; m.CompareTo(ate) <= 0; m = m.Seguinte())
        {
            meses.Add(m);
            if (meses.Count > 24)
                throw new PedidoInvalido("São mais de 24 meses de uma vez. Confirme os anos.");
        }

        // Loaded with tracking, so existing charges that receive an imputation below are saved
        // together with the new payment.
        var jaLancados = await _db.Encargos
            .Where(e => e.FracaoId == fracao.Id && !e.Anulado)
            .ToListAsync(ct);

        var novos = new List<(Encargo? JaLancado, MesPorCobrar Mes, decimal Valor)>();
        foreach (var mes in meses)
        {
            // The value is taken on the first day of each month. A month in which a new vigência
            // begins later on uses the older value.
            var valor = condominio.QuotaFixaEm(mes.PrimeiroDia)
                ?? throw new PedidoInvalido($"Não há quota fixa em vigor em {mes}.");

            // A component worth zero is skipped, so a vigência without reserve fund produces only
            // the quota charge for that month.
            foreach (var (tipo, montante) in new (TipoDeEncargo Tipo, decimal Valor)[]
            {
                (TipoDeEncargo.QuotaOrdinaria, valor.Quota),
                (TipoDeEncargo.FundoDeReserva, valor.FundoDeReserva),
            }.Where(t => t.Valor > 0m))
            {
                var mesPorCobrar = new MesPorCobrar(tipo, mes, montante);
                // SingleOrDefault throws if the fraction has two non-annulled charges of the same
                // type and period.
                var jaExiste = jaLancados.SingleOrDefault(e => e.Tipo == tipo && e.Periodo == mes);
                if (jaExiste is null)
                {
                    novos.Add((null, mesPorCobrar, montante));
                    continue;
                }

                // Any month already fully settled rejects the whole request; nothing has been
                // saved at this point.
                if (jaExiste.PorLiquidar <= 0m)
                    throw new PedidoInvalido($"A fracção {fracao.Designacao} já tem '{jaExiste.Descricao}' pago.");

                // Já lançado mas ainda por liquidar: quita-se o que resta, no mesmo recibo.
                novos.Add((jaExiste, mesPorCobrar, jaExiste.PorLiquidar));
            }
        }

        // The receipt total is the full amount of each new month plus the remainder of each
        // existing charge. For example, a new 40.00 quota, a new 4.00 reserve and an existing
        // quota with 15.00 left give 59.00.
        var pagamento = Pagamento.AntesDoArranque(
            fracao, novos.Sum(n => n.Valor), arranque);

        var lancados = new List<Encargo>();
        foreach (var (jaLancado, mes, valor) in novos)
        {
            // New charges come from Encargo.Antecipado and are tied to this payment. Only they are
            // added to the set; existing ones are already tracked.
            var encargo = jaLancado ?? Traducao.Traduzir(() => Encargo.Antecipado(fracao, mes, pagamento));
            if (jaLancado is null)
                _db.Encargos.Add(encargo);

            // Each charge receives exactly the value summed above, so the imputations add up to
            // the payment total.
            Traducao.Traduzir(() => pagamento.Imputar(encargo, valor));
            lancados.Add(encargo);
        }

        // Receipt lines are registered after every imputation, from the full list of charges
        // touched.
        pagamento.RegistarLinhasDeAbertura(lancados);

        _db.Pagamentos.Add(pagamento);
        // One save persists the payment, the new charges and the changes to existing charges
        // together.
        await _db.SaveChangesAsync(ct);

        // Re-reads the saved payment to return it with its fraction designation; the query matches
        // the one id just saved.
        return (await MesesPagosAsync(_db.Pagamentos.Where(p => p.Id == pagamento.Id), ct))[0];
    }

    /// <summary>
    /// Anula um registo de meses pagos antes do arranque. As quotas que o próprio
    /// registo criou e que ficaram sem nada liquidado são removidas.
    /// </summary>
    public async Task RemoverMesesPagosAsync(Guid pagamentoId, CancellationToken ct = default)
    {
        // The result is discarded; the call only enforces that a condominium is chosen.
        CondominioOuLevanta();

        // Only opening payments that are not annulled qualify, so a second removal of the same
        // record fails here. Imputations are included because their charge ids are needed next.
        var pagamento = await _db.Pagamentos.Include(p => p.Imputacoes)
            .SingleOrDefaultAsync(p => p.Id == pagamentoId && p.DeAbertura && !p.Anulado, ct)
            ?? throw new PedidoInvalido("Esse registo de meses pagos não existe neste condomínio.");

        // Covers both the charges this payment created and pre-existing charges it settled.
        var ids = pagamento.Imputacoes.Select(i => i.EncargoId).ToList();
        var encargos = await _db.Encargos.Where(e => ids.Contains(e.Id)).ToListAsync(ct);

        Traducao.Traduzir(() => pagamento.Anular("Removido da abertura", encargos));

        // Runs after Anular, so ValorLiquidado is read as Anular leaves it. Only charges created
        // by this payment are removed; charges it merely settled stay.
        foreach (var e in encargos.Where(e =>
            e.AntecipadoPorId == pagamento.Id && e.ValorLiquidado == 0m))
            _db.Encargos.Remove(e);

        await _db.SaveChangesAsync(ct);
    }

    // ------------------------------------------------------------- mutações

    /// <summary>
    /// Regista, numa fracção, meses em dívida antes do arranque: um encargo de abertura
    /// por mês para a quota e outro para o fundo de reserva, com os valores pedidos.
    /// Meses já registados na fracção são recusados.
    /// </summary>
    public async Task<IReadOnlyList<DividaDeAbertura>> AcrescentarMesesAsync(
        PedidoDeMesesEmDivida pedido, CancellationToken ct = default)
    {
        var (arranque, fracao) = await ArranqueEFracaoAsync(pedido.FracaoId, ct);

        var de = Traducao.Traduzir(() => new PeriodoMensal(pedido.DeAno, pedido.DeMes));
        var ate = Traducao.Traduzir(() => new PeriodoMensal(pedido.AteAno, pedido.AteMes));
        if (ate.CompareTo(de) < 0)
            throw new PedidoInvalido($"O último mês ({ate}) é anterior ao primeiro ({de}).");
        // Both values must be non-negative and not both zero; quota 0 with reserve 5.00 is
        // accepted.
        if (pedido.Quota < 0m || pedido.FundoDeReserva < 0m
            || pedido.Quota + pedido.FundoDeReserva == 0m)
            throw new PedidoInvalido("Indique o valor da quota, do fundo de reserva, ou dos dois.");

        var meses = new List<PeriodoMensal>();
        for (var m = de; m.CompareTo(ate) <= 0; m = m.Seguinte())
        {
            meses.Add(m);
            if (meses.Count > MaximoDeMeses)
                throw new PedidoInvalido($"São mais de {MaximoDeMeses} meses de uma vez. Confirme os anos.");
        }

        // Only positive components become charge types. The description text is later suffixed
        // with the month.
        var tipos = new List<(TipoDeEncargo Tipo, string Descricao, decimal Valor)>();
        if (pedido.Quota > 0m) tipos.Add((TipoDeEncargo.QuotaOrdinaria, "Quota", pedido.Quota));
        if (pedido.FundoDeReserva > 0m) tipos.Add((TipoDeEncargo.FundoDeReserva, "Fundo de reserva", pedido.FundoDeReserva));

        // The database filter narrows by year only; exact months are matched in memory below.
        // Charges without a year, such as non-monthly debts, never count as conflicts.
        var anos = meses.Select(m => m.Ano).Distinct().ToList();
        var jaExistentes = await _db.Encargos.AsNoTracking()
            .Where(e => e.FracaoId == fracao.Id && !e.Anulado
                        && e.Ano != null
                        && anos.Contains(e.Ano!.Value))
            .Select(e => new { e.Tipo, e.Ano, e.Mes, e.Descricao })
            .ToListAsync(ct);

        // A clash with any non-annulled charge of the same type and month rejects the request,
        // whether or not it is an opening charge. Ordering makes the message name the earliest
        // clash.
        var repetido = jaExistentes.OrderBy(e => e.Ano).ThenBy(e => e.Mes).ThenBy(e => e.Tipo).FirstOrDefault(e =>
            tipos.Any(t => t.Item1 == e.Tipo) && meses.Any(m => m.Ano == e.Ano && m.Mes == e.Mes));
        if (repetido is not null)
            throw new PedidoInvalido($"A fracção {fracao.Designacao} já tem '{repetido.Descricao}' registado.");

        // One charge per month and type; for example, three months with both values give six
        // charges, described like "Quota" followed by the month.
        var criados = Traducao.Traduzir(() => meses
            .SelectMany(mes => tipos.Select(t => Encargo.DeAberturaPara(
                fracao, t.Tipo, $"{t.Descricao} {mes}", t.Valor, mes, arranque)))
            .ToList());

        _db.Encargos.AddRange(criados);
        await _db.SaveChangesAsync(ct);

        // Ids are read after the save, then the new rows are re-read so they come back in
        // DescreverAsync's order with designations.
        var ids = criados.Select(e => e.Id).ToList();
        return await DescreverAsync(_db.Encargos.Where(e => ids.Contains(e.Id)), ct);
    }

    /// <summary>Dívida que não é de um mês: regista-se sem período, com o arranque do condomínio.</summary>
    public async Task<DividaDeAbertura> AcrescentarOutraAsync(
        PedidoDeOutraDivida pedido, CancellationToken ct = default)
    {
        var (arranque, fracao) = await ArranqueEFracaoAsync(pedido.FracaoId, ct);

        // Only these three strings are accepted; monthly types are registered through
        // AcrescentarMesesAsync instead.
        var tipo = pedido.Tipo switch
        {
            "Seguro"              => TipoDeEncargo.Seguro,
            "QuotaExtraordinaria" => TipoDeEncargo.QuotaExtraordinaria,
            "Outro"               => TipoDeEncargo.Outro,
            _ => throw new PedidoInvalido($"Tipo de dívida desconhecido: '{pedido.Tipo}'."),
        };

        // The period is null because the debt is not tied to a month.
        var encargo = Traducao.Traduzir(() => Encargo.DeAberturaPara(
            fracao, tipo, pedido.Descricao, pedido.Valor, null, arranque));
        _db.Encargos.Add(encargo);
        await _db.SaveChangesAsync(ct);

        return (await DescreverAsync(_db.Encargos.Where(e => e.Id == encargo.Id), ct))[0];
    }

    /// <summary>Corrige o valor de uma dívida de abertura.</summary>
    public async Task<DividaDeAbertura> CorrigirValorAsync(
        Guid encargoId, PedidoDeValorDeDivida pedido, CancellationToken ct = default)
    {
        // The charge is loaded tracked, so the corrected value is written by the save below.
        var encargo = await DeAberturaOuLevantaAsync(encargoId, ct);

        Traducao.Traduzir(() => encargo.CorrigirValorDeAbertura(pedido.Valor));
        await _db.SaveChangesAsync(ct);

        return (await DescreverAsync(_db.Encargos.Where(e => e.Id == encargoId), ct))[0];
    }

    /// <summary>
    /// Remove uma dívida de abertura; se já lhe foi pago alguma coisa, é recusada.
    /// </summary>
    public async Task RemoverAsync(Guid encargoId, CancellationToken ct = default)
    {
        var encargo = await DeAberturaOuLevantaAsync(encargoId, ct);

        // Any settled amount, however small, blocks removal.
        if (encargo.ValorLiquidado > 0m)
            throw new PedidoInvalido(
                $"De '{encargo.Descricao}' já foram pagos {encargo.ValorLiquidado:N2} €; não pode ser removida.");

        _db.Encargos.Remove(encargo);
        await _db.SaveChangesAsync(ct);
    }

    // ------------------------------------------------------------- auxiliares

    private async Task<(DateOnly Arranque, Fracao Fracao)> ArranqueEFracaoAsync(
        Guid fracaoId, CancellationToken ct)
    {
        var condominioId = CondominioOuLevanta();

        // Projects only the startup date. A missing condominium also yields null and gets the same
        // message.
        var arranque = await _db.Condominios
            .Where(c => c.Id == condominioId)
            .Select(c => c.DataDeArranque)
            .SingleOrDefaultAsync(ct);
        if (arranque is null)
            throw new PedidoInvalido(
                "O condomínio não tem data de arranque. Defina-a nos dados do condomínio antes de registar dívidas.");

        var fracao = await _db.Fracoes.AsNoTracking()
            .SingleOrDefaultAsync(f => f.Id == fracaoId, ct)
            ?? throw new PedidoInvalido("A fracção não existe neste condomínio.");

        return (arranque.Value, fracao);
    }

    /// <summary>
    /// Loads the charge tracked and rejects any charge that is not an opening debt, so the
    /// correction and removal paths cannot touch charges issued by the application.
    /// </summary>
    private async Task<Encargo> DeAberturaOuLevantaAsync(Guid encargoId, CancellationToken ct)
    {
        CondominioOuLevanta();

        var encargo = await _db.Encargos
            .SingleOrDefaultAsync(e => e.Id == encargoId, ct)
            ?? throw new PedidoInvalido("A dívida não existe neste condomínio.");

        if (!encargo.DeAbertura)
            throw new PedidoInvalido(
                $"'{encargo.Descricao}' foi emitido pela aplicação e não é dívida de abertura.");

        return encargo;
    }

    /// <summary>Cada encargo, com a designação da fracção dele.</summary>
    private async Task<IReadOnlyList<DividaDeAbertura>> DescreverAsync(
        IQueryable<Encargo> encargos, CancellationToken ct)
    {
        // The join runs in the database; ordering happens in memory so an ordinal string
        // comparison can be used.
        var linhas = await encargos.AsNoTracking()
            .Join(_db.Fracoes, e => e.FracaoId, f => f.Id,
                (e, f) => new { Encargo = e, f.Designacao })
            .ToListAsync(ct);

        // Sorted by fraction designation using ordinal comparison, then by emission date, then by
        // charge type.
        return linhas
            .OrderBy(l => l.Designacao, StringComparer.Ordinal)
            .ThenBy(l => l.Encargo.DataDeEmissao)
            .ThenBy(l => l.Encargo.Tipo)
            .Select(l => new DividaDeAbertura(
                l.Encargo.Id,
                l.Encargo.FracaoId,
                l.Designacao,
                ConsultaDeContasCorrentes.NomeDoTipo(l.Encargo.Tipo),
                l.Encargo.Descricao,
                l.Encargo.Periodo?.ToString(),
                l.Encargo.Valor,
                l.Encargo.ValorLiquidado))
            .ToList();
    }

    /// <summary>
    /// Lists each payment with its fraction designation, sorted by designation, and with the
    /// descriptions of its receipt lines.
    /// </summary>
    private async Task<IReadOnlyList<MesesPagosAntesDoArranque>> MesesPagosAsync(
        IQueryable<Pagamento> pagamentos, CancellationToken ct)
    {
        var linhas = await pagamentos.AsNoTracking()
            .Join(_db.Fracoes, p => p.FracaoId, f => f.Id,
                (p, f) => new { Pagamento = p, f.Designacao })
            .ToListAsync(ct);

        return linhas
            .OrderBy(l => l.Designacao, StringComparer.Ordinal)
            .Select(l => new MesesPagosAntesDoArranque(
                l.Pagamento.Id,
                l.Pagamento.FracaoId,
                l.Designacao,
                l.Pagamento.Valor,
                l.Pagamento.LinhasDoRecibo.Select(x => x.Descricao).ToList()))
            .ToList();
    }

    /// <summary>
    /// Shared guard for every mutation: returns the chosen condominium id or throws PedidoInvalido.
    /// </summary>
    private Guid CondominioOuLevanta() =>
        _condominioAtual.Id != Guid.Empty
            ? _condominioAtual.Id
            : throw new PedidoInvalido("Não há condomínio escolhido.");
}
