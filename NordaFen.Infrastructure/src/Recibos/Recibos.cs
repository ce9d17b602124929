using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Recibos;
using NordaFen.Contracts.Recibos;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Condominos;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.Data;
using PropostaDeRecibo = NordaFen.Contracts.Recibos.PropostaDeRecibo;

namespace NordaFen.Infrastructure.Recibos;

/// <summary>
/// Os recibos do condomínio escolhido, do lado do EF.
///
///   A PROPOSTA diz como o valor recebido se reparte pelas dívidas da fracção e pelos
///   meses que ainda estão por cobrar.
///
///   O NÚMERO segue a ordem do ano: o recibo emitido leva o número seguinte ao maior
///   que o ano já tem.
///
///   O VALOR do que se paga antecipado vem do que o condomínio diz que esse mês vale, e
///   não do que a página mandar.
///
/// Sem condomínio escolhido não se emite, anula nem corrige nada.
/// </summary>
public sealed class Recibos(
    NordaFenDbContext db,
    ICondominioAtual condominioAtual,
    IRelogio relogio,
    IDesenhadorDeRecibos desenhador) : IRecibos
{
    internal const string MensagemAoCondominoDeOrigem =
        "Receba o seu recibo comodamente por email, poupa a natureza e pode arquivar no seu computador em formato digital.";

    public async Task<PropostaDeRecibo> ProporAsync(PedidoDePropostaDeRecibo pedido, CancellationToken ct = default)
    {
        (Condominio condominio, Fracao fracao) = await CondominioEFracaoAsync(pedido.FracaoId, ct);
        // The proposal only reads, so nothing is tracked and nothing is saved.
        List<Encargo> encargos = await EncargosDaFracaoAsync(fracao.Id, rastrear: false, ct);

        // A missing exclusion list means nothing is excluded.
        HashSet<Guid> excluidos = (pedido.Excluidos ?? Array.Empty<Guid>()).ToHashSet();

        // Only encargos that are not voided and have a month count here. MesesPorCobrar leaves
        // these out of what can still be paid in advance.
        HashSet<(TipoDeEncargo, PeriodoMensal)> jaCobrados = [.. JaCobrados(encargos)];

        ResultadoDaProposta proposta = Traducao.Traduzir(() => NordaFen.Domain.ContasCorrentes.PropostaDeRecibo.Propor(pedido.Valor, encargos, excluidos, condominio.MesesPorCobrar(jaCobrados)));

        // The holder shown is the one on the current day, while issuing uses the date of the
        // payment.
        Pagador? titular = await TitularEmAsync(fracao.Id, relogio.Hoje, ct);
        IReadOnlyList<LinhaDeRecibo> linhas =
        [
            .. proposta.Linhas.Select(l => new LinhaDeRecibo(l.EncargoId, l.Tipo.ToString(), l.Descricao, l.Periodo?.Ano, l.Periodo?.Mes, l.EmDivida, l.Valor, l.Antecipada))
        ];
        IReadOnlyList<LinhaDeRecibo> excluidas =
        [
            .. encargos
                .Where(e => excluidos.Contains(e.Id) && e.PorLiquidar > 0)
                .OrderBy(e => e.DataDeVencimento)
                .Select(e => new LinhaDeRecibo(e.Id, e.Tipo.ToString(), e.Descricao, e.Periodo?.Ano, e.Periodo?.Mes, e.PorLiquidar, 0m, false))
        ];
        // PerdoadoEm is read as set on every forgiven encargo.
        IReadOnlyList<DividaPerdoada> perdoadas = [.. encargos
            .Where(e => e.Perdoado)
            .OrderBy(e => e.DataDeVencimento)
            .Select(e => new DividaPerdoada(e.Id, e.Descricao, e.ValorPerdoado, e.PerdoadoEm!.Value, e.MotivoDoPerdao))];

        return new PropostaDeRecibo(
            fracao.Id,
            fracao.Designacao,
            titular?.Nome,
            pedido.Valor,
            linhas,
            excluidas,
            proposta.Credito,
            encargos.Sum(e => e.PorLiquidar),
            perdoadas);
    }

    public async Task PerdoarAsync(Guid encargoId, PedidoDePerdao pedido, CancellationToken ct = default)
    {
        Encargo encargo = await EncargoAsync(encargoId, ct);

        Traducao.Traduzir(() => encargo.Perdoar(pedido.Motivo, relogio.Hoje));

        await db.SaveChangesAsync(ct);
    }

    public async Task DesfazerPerdaoAsync(Guid encargoId, CancellationToken ct = default)
    {
        Encargo encargo = await EncargoAsync(encargoId, ct);

        Traducao.Traduzir(encargo.DesfazerPerdao);

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Uma dívida que o condomínio corrente não tem por sua é uma dívida que não há.
    /// </summary>
    private async Task<Encargo> EncargoAsync(Guid encargoId, CancellationToken ct)
    {
        // Without a chosen condominium the lookup is refused before any query runs.
        if (condominioAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        // Voided encargos are treated as not existing, so they can be neither forgiven nor
        // un-forgiven.
        return await db.Encargos.SingleOrDefaultAsync(e => e.Id == encargoId && !e.Anulado, ct)
            ?? throw new PedidoInvalido("A dívida não existe neste condomínio.");
    }

    public async Task<ReciboEmitido> EmitirAsync(PedidoDeRecibo pedido, CancellationToken ct = default)
    {
        // TryParse also takes a numeric text such as "42" and returns that value even if no member
        // has it. IsDefined rejects those.
        if (!Enum.TryParse<ModoDePagamento>(pedido.Modo, ignoreCase: true, out ModoDePagamento modo) || !Enum.IsDefined(modo))
        {
            throw new PedidoInvalido($"Modo de pagamento desconhecido: '{pedido.Modo}'.");
        }

        // Unlike the payment mode, the account name must match the member name exactly, case
        // included.
        TipoDeConta conta = pedido.Conta switch
        {
            nameof(TipoDeConta.DepositosAOrdem) => TipoDeConta.DepositosAOrdem,
            nameof(TipoDeConta.Caixa) => TipoDeConta.Caixa,
            // A conta diz de onde entrou o dinheiro, e isso tem de poder ficar escrito
            // antes de o extracto aparecer.
            _ => throw new PedidoInvalido($"Conta de entrada desconhecida: '{pedido.Conta}'.")
        };

        (Condominio condominio, Fracao fracao) = await CondominioEFracaoAsync(pedido.FracaoId, ct);

        // Equal to the start date is allowed. A condominium with no start date accepts any date.
        if (condominio.DataDeArranque is DateOnly arranque && pedido.Data < arranque)
        {
            throw new PedidoInvalido($"O recibo não pode ser anterior ao arranque ({arranque:dd/MM/yyyy}).");
        }

        // These are loaded with tracking, unlike in ProporAsync, because imputing changes them and
        // SaveChangesAsync has to write those changes.
        List<Encargo> encargos = await EncargosDaFracaoAsync(fracao.Id, rastrear: true, ct);

        HashSet<(TipoDeEncargo, PeriodoMensal)> jaCobrados = [.. JaCobrados(encargos)];

        Pagamento recibo = Traducao.Traduzir(() => new Pagamento(fracao, pedido.Valor, pedido.Data, modo, pedido.Referencia));

        // Uma linha pode abater à dívida, e outra pode pagar um encargo antes de ele
        // ter sido cobrado: a primeira liquida o que se deve, a segunda antecipa o que
        // ainda não se deve. As duas no mesmo recibo, porque foi assim que se recebeu o
        // dinheiro.
        List<Encargo> usados = [];

        // Zero lines are dropped before the sign check, so they neither fail nor reach the used
        // list.
        foreach (LinhaPedida linha in pedido.Linhas.Where(l => l.Valor != 0m))
        {
            if (linha.Valor < 0m)
            {
                throw new PedidoInvalido("Uma linha do recibo não pode ter valor negativo.");
            }

            Encargo encargo;

            if (linha.EncargoId is not null)
            {
                // Um encargo que não é desta fracção conta como inexistente.
                encargo = encargos.SingleOrDefault(e => e.Id == linha.EncargoId.Value)
                    ?? throw new PedidoInvalido("Uma das linhas não é uma dívida desta fracção.");
            }
            else
            {
                // An advance creates its encargo now, so it is added to the context in the same
                // save as the receipt.
                encargo = Antecipar(condominio, fracao, linha, jaCobrados, recibo);
            }

            Traducao.Traduzir(() => recibo.Imputar(encargo, linha.Valor));

            usados.Add(encargo);
        }

        Pagador? pagador = await TitularEmAsync(fracao.Id, pedido.Data, ct);

        // Without any numbered receipt in the year, MaxAsync gives null and numbering starts at 1.
        // The number is read, not reserved: two issues at once can both pick the same one, which
        // the unique index catch further down turns into a conflict.
        int ultimo = await db.Pagamentos
            .Where(p => p.AnoDoRecibo == pedido.Data.Year)
            .MaxAsync(p => p.NumeroDoRecibo, ct) ?? 0;

        // This runs after every line has been imputed, so it sees the same tracked encargos this
        // receipt has just paid or created.
        recibo.AnotarDividasEmAtraso(encargos);

        // The new number is the year's highest plus one, so with receipts 1 to 41 in the year this
        // one becomes 42. Only the encargos of non-zero lines reach the receipt as used.
        Traducao.Traduzir(() => recibo.Numerar(ultimo + 1, conta, pagador, usados));

        db.Pagamentos.Add(recibo);

        ReciboEmitido emitido = Descrever(recibo, fracao.Designacao, fracao.Andar);

        // O PDF é este recibo e mais nenhum: o valor, os encargos escolhidos, o meio de
        // pagamento e a data vêm todos dele. Fica guardado ao lado do recibo, para que o
        // que se entrega depois seja o que se emitiu.
        db.PdfsDosRecibos.Add(new PdfDoRecibo(recibo.Id, condominio.Id, desenhador.Desenhar(await ParaImprimirAsync(condominio, emitido, ct)), relogio.Agora));

        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException ex) when (ErrosDaBase.ChocaComOIndiceUnico(ex))
        {
            throw new PedidoEmConflito("Saiu outro recibo ao mesmo tempo com o mesmo número. Tente emitir de novo.");
        }

        return emitido;
    }

    /// <summary>
    /// Pagar adiantado a quota seguinte não é um trabalho que tenha ficado por fazer: é
    /// uma escolha de quem tem o dinheiro na mão. O mês é escolhido, e por isso o encargo
    /// nasce já com ele, no mesmo passo, para que o recibo o veja como uma prestação que
    /// se paga e não como uma promessa do lançamento mensal.
    /// </summary>
    private Encargo Antecipar(Condominio condominio, Fracao fracao, LinhaPedida linha, HashSet<(TipoDeEncargo, PeriodoMensal)> jaCobrados, Pagamento recibo)
    {
        TipoDeEncargo tipo = linha.Tipo switch
        {
            nameof(TipoDeEncargo.QuotaOrdinaria) => TipoDeEncargo.QuotaOrdinaria,
            nameof(TipoDeEncargo.FundoDeReserva) => TipoDeEncargo.FundoDeReserva,
            // Um único, uma instalação ou uma factura: estes não repetem todos os
            // meses, e por isso ninguém os antecipa. Aceitá-los aqui era criar um
            // caminho por onde uma instalação se paga duas vezes.
            _ => throw new PedidoInvalido("Só a quota e o fundo de reserva se pagam adiantado.")
        };

        // Both year and month are required. PeriodoMensal then decides whether the pair is valid.
        if (linha.Ano is not int ano || linha.Mes is not int numeroDoMes)
        {
            throw new PedidoInvalido("Um mês pago adiantado tem de dizer qual é.");
        }

        PeriodoMensal periodo = Traducao.Traduzir(() => new PeriodoMensal(ano, numeroDoMes));

        // O mês e o valor vêm do que o condomínio ainda tem por cobrar a esta fracção, e
        // não do que a página mandar. Um mês que já foi cobrado não se antecipa.
        MesPorCobrar mes = condominio.MesesPorCobrar(jaCobrados)
            .FirstOrDefault(m => m.Tipo == tipo && m.Periodo == periodo)
            ?? throw new PedidoInvalido(
                $"{(tipo == TipoDeEncargo.QuotaOrdinaria ? "A quota" : "O fundo de reserva")} de {periodo} " +
                "não está por cobrar a esta fracção.");

        // Um adiantamento não pode levar mais do que o mês vale.
        if (linha.Valor > mes.Valor)
        {
            // A lower amount is allowed, so a month can be paid in part in advance.
            throw new PedidoInvalido($"{mes.Descricao} é de {mes.Valor:N2} €; a linha não pode levar mais do que isso.");
        }

        Encargo encargo = Traducao.Traduzir(() => Encargo.Antecipado(fracao, mes, recibo));

        // O mês passa a contar como cobrado, para que outra linha do mesmo recibo não o
        // antecipe de novo.
        jaCobrados.Add((tipo, periodo));

        db.Encargos.Add(encargo);

        return encargo;
    }

    private static IEnumerable<(TipoDeEncargo, PeriodoMensal)> JaCobrados(IEnumerable<Encargo> encargos) =>
        encargos.Where(e => !e.Anulado && e.Periodo is not null).Select(e => (e.Tipo, e.Periodo!.Value));

    private async Task<List<Encargo>> EncargosDaFracaoAsync(Guid fracaoId, bool rastrear, CancellationToken ct)
    {
        IQueryable<Encargo> query = db.Encargos.Where(e => e.FracaoId == fracaoId && !e.Anulado);

        return await (rastrear ? query : query.AsNoTracking()).ToListAsync(ct);
    }

    private async Task<(Condominio Condominio, Fracao Fracao)> CondominioEFracaoAsync(Guid fracaoId, CancellationToken ct)
    {
        if (condominioAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        Condominio condominio = await db.Condominios
            .AsNoTracking()
            .Include(c => c.ValoresDeQuota)
            .SingleOrDefaultAsync(c => c.Id == condominioAtual.Id, ct)
            ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");

        Fracao fracao = await db.Fracoes.AsNoTracking().SingleOrDefaultAsync(f => f.Id == fracaoId, ct)
            ?? throw new PedidoInvalido("A fracção não existe neste condomínio.");

        return (condominio, fracao);
    }

    /// <summary>
    /// The owner of a share on a given day.
    ///
    /// The day is the day the money is dated, not the day of the issue: a receipt is
    /// issued whenever, and tomorrow may be another owner's.
    /// </summary>
    private async Task<Pagador?> TitularEmAsync(Guid fracaoId, DateOnly dia, CancellationToken ct)
    {
        // Both ends are inclusive, and a missing end date means the holding is still open. If
        // periods overlap on that day, only one holder is taken.
        var titular = await db.Titularidades.AsNoTracking()
            .Where(t => t.FracaoId == fracaoId && t.Desde <= dia && (t.Ate == null || t.Ate >= dia))
            .Join(db.Condominos, t => t.CondominoId, c => c.Id, (t, c) => new { c.Id, c.Nome, c.Nif })
            .FirstOrDefaultAsync(ct);

        // A holder may have no NIF, and then the payer is stored without one.
        return titular is null ? null : new Pagador(titular.Id, titular.Nome, titular.Nif?.Valor);
    }

    public async Task<IReadOnlyList<ReciboEmitido>> DoAnoAsync(int ano, CancellationToken ct = default)
    {
        // With no chosen condominium the reading methods return empty instead of failing.
        if (condominioAtual.Id == Guid.Empty)
        {
            return [];
        }

        var linhas = await db.Pagamentos
            .AsNoTracking()
            .Where(p => p.AnoDoRecibo == ano && p.NumeroDoRecibo != null)
            .Join(db.Fracoes, p => p.FracaoId, f => f.Id, (p, f) => new { Recibo = p, f.Designacao, f.Andar })
            .ToListAsync(ct);

        Dictionary<Guid, EnvioDeRecibo> ultimos = await UltimosEnviosAsync(linhas.Select(r => r.Recibo.Id).ToList(), ct);

        return linhas
            .OrderByDescending(r => r.Recibo.NumeroDoRecibo)
            .Select(r => Descrever(r.Recibo, r.Designacao, r.Andar, ultimos.GetValueOrDefault(r.Recibo.Id)))
            .ToList();
    }

    public async Task<IReadOnlyList<ReciboEmitido>> DoCondominoAsync(Guid condominoId, IReadOnlyCollection<Guid> fracoes, CancellationToken ct = default)
    {
        if (condominioAtual.Id == Guid.Empty)
        {
            return [];
        }

        List<Guid> ids = [.. fracoes];

        // Os recibos que ele pagou, e só nas fracções pedidas.
        var linhas = await db.Pagamentos
            .AsNoTracking()
            .Where(p => p.PagadorId == condominoId && ids.Contains(p.FracaoId) && p.NumeroDoRecibo != null)
            .Join(db.Fracoes, p => p.FracaoId, f => f.Id, (p, f) => new { Recibo = p, f.Designacao, f.Andar })
            .ToListAsync(ct);

        return linhas
            .OrderByDescending(r => r.Recibo.AnoDoRecibo).ThenByDescending(r => r.Recibo.NumeroDoRecibo)
            .Select(r => Descrever(r.Recibo, r.Designacao, r.Andar))
            .ToList();
    }

    /// <summary>
    /// O envio mais recente de cada um dos recibos pedidos.
    /// </summary>
    private async Task<Dictionary<Guid, EnvioDeRecibo>> UltimosEnviosAsync(List<Guid> recibos, CancellationToken ct)
    {
        List<EnvioDeRecibo> envios = await db.EnviosDeRecibos.AsNoTracking()
            .Where(e => recibos.Contains(e.PagamentoId))
            .ToListAsync(ct);

        // Each group has at least one send, so MaxBy always returns an item here. Ties on the time
        // keep the first one found.
        return envios.GroupBy(e => e.PagamentoId).ToDictionary(g => g.Key, g => g.MaxBy(e => e.Em)!);
    }

    public async Task<ReciboEmitido?> ObterAsync(Guid reciboId, CancellationToken ct = default)
    {
        if (condominioAtual.Id == Guid.Empty)
        {
            return null;
        }

        var linha = await db.Pagamentos
            .AsNoTracking()
            .Where(p => p.Id == reciboId && p.NumeroDoRecibo != null)
            .Join(db.Fracoes, p => p.FracaoId, f => f.Id, (p, f) => new { Recibo = p, f.Designacao, f.Andar })
            .SingleOrDefaultAsync(ct);

        if (linha is null)
        {
            return null;
        }

        Dictionary<Guid, EnvioDeRecibo> ultimos = await UltimosEnviosAsync([reciboId], ct);

        return Descrever(linha.Recibo, linha.Designacao, linha.Andar, ultimos.GetValueOrDefault(reciboId));
    }

    public async Task<ReciboEmitido?> AnularAsync(Guid reciboId, PedidoDeAnulacaoDeRecibo pedido, CancellationToken ct = default)
    {
        if (condominioAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        Pagamento recibo = await db.Pagamentos
            .Include(p => p.Imputacoes)
            .SingleOrDefaultAsync(p => p.Id == reciboId && p.NumeroDoRecibo != null, ct)
            ?? throw new PedidoInvalido("O recibo não existe neste condomínio.");

        List<Guid> ids = [.. recibo.Imputacoes.Select(i => i.EncargoId)];
        List<Encargo> encargos = await db.Encargos.Where(e => ids.Contains(e.Id)).ToListAsync(ct);

        Traducao.Traduzir(() => recibo.Anular(pedido.Motivo, encargos));

        // Se o recibo tinha antecipado um encargo que ainda não tinha sido cobrado,
        // esse encargo desaparece com ele: era uma antecipação, e sem recibo não a há.
        foreach (Encargo e in encargos.Where(e => e.AntecipadoPorId == recibo.Id && e.ValorLiquidado == 0 && !e.Perdoado))
        {
            db.Encargos.Remove(e);
        }

        var fracao = await db.Fracoes
            .Where(f => f.Id == recibo.FracaoId)
            .Select(f => new { f.Designacao, f.Andar })
            .SingleAsync(ct);

        ReciboEmitido descrito = Descrever(recibo, fracao.Designacao, fracao.Andar);

        // Se o recibo tem PDF guardado, guarda-se também o da anulação.
        PdfDoRecibo? pdf = await db.PdfsDosRecibos.SingleOrDefaultAsync(p => p.PagamentoId == reciboId, ct);
        if (pdf is not null)
        {
            // The voiding PDF is stored only beside an existing one. Without a stored PDF,
            // PdfAsync draws a new one from the voided receipt when asked.
            pdf.GuardarAnulacao(await DesenharAsync(descrito, ct), relogio.Agora);
        }

        await db.SaveChangesAsync(ct);

        return descrito;
    }

    public async Task<ReciboEmitido?> CorrigirDataAsync(Guid reciboId, PedidoDeCorrecaoDeData pedido, CancellationToken ct = default)
    {
        if (condominioAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        Pagamento recibo = await db.Pagamentos.Where(p => p.Id == reciboId && p.NumeroDoRecibo != null).SingleOrDefaultAsync(ct)
            ?? throw new PedidoInvalido("O recibo não existe neste condomínio.");

        Condominio condominio = await db.Condominios.AsNoTracking().SingleAsync(c => c.Id == condominioAtual.Id, ct);

        if (condominio.DataDeArranque is DateOnly arranque && pedido.Data < arranque)
        {
            throw new PedidoInvalido($"O recibo não pode ser anterior ao arranque ({arranque:dd/MM/yyyy}).");
        }

        // A nova data tem de ficar entre as dos recibos vizinhos na numeração do ano.
        IQueryable<Pagamento> doAno = db.Pagamentos.Where(p => p.AnoDoRecibo == recibo.AnoDoRecibo && p.NumeroDoRecibo != null);

        // Neighbours are taken by number within the same year, whether or not they are voided.
        Pagamento? anterior = await doAno.Where(p => p.NumeroDoRecibo < recibo.NumeroDoRecibo)
            .OrderByDescending(p => p.NumeroDoRecibo).FirstOrDefaultAsync(ct);

        Pagamento? seguinte = await doAno.Where(p => p.NumeroDoRecibo > recibo.NumeroDoRecibo)
            .OrderBy(p => p.NumeroDoRecibo).FirstOrDefaultAsync(ct);

        // Equal dates are allowed. With receipt 5 dated 10/03 and receipt 7 dated 20/03, receipt 6
        // may take any date from 10/03 to 20/03.
        if (anterior is not null && pedido.Data < anterior.Data)
        {
            throw new PedidoInvalido($"O recibo anterior, {anterior.Recibo}, é de {anterior.Data:dd/MM/yyyy}: este não pode ficar antes dele.");
        }

        if (seguinte is not null && pedido.Data > seguinte.Data)
        {
            throw new PedidoInvalido($"O recibo seguinte, {seguinte.Recibo}, é de {seguinte.Data:dd/MM/yyyy}: este não pode ficar depois dele.");
        }

        // O dono da fracção no dia da data que passa a dizer.
        Pagador? pagador = await TitularEmAsync(recibo.FracaoId, pedido.Data, ct);

        Traducao.Traduzir(() => recibo.CorrigirData(pedido.Data, relogio.Hoje, pagador));

        // As dívidas em atraso só se voltam a anotar quando não há recibo posterior desta
        // fracção: só então os encargos de agora dizem o que estava em dívida.
        bool haPosteriores = await db.Pagamentos.AnyAsync(p =>
            p.FracaoId == recibo.FracaoId && !p.Anulado && p.Id != recibo.Id &&
            (p.AnoDoRecibo > recibo.AnoDoRecibo || (p.AnoDoRecibo == recibo.AnoDoRecibo && p.NumeroDoRecibo > recibo.NumeroDoRecibo)), ct);

        // If a later receipt exists, the overdue list stored with this one stays as it was.
        if (!haPosteriores)
        {
            // These are read without tracking because they are only read to build the overdue
            // list.
            List<Encargo> encargos = await EncargosDaFracaoAsync(recibo.FracaoId, rastrear: false, ct);

            recibo.AnotarDividasEmAtraso(encargos);
        }

        var fracao = await db.Fracoes
            .Where(f => f.Id == recibo.FracaoId)
            .Select(f => new { f.Designacao, f.Andar })
            .SingleAsync(ct);

        ReciboEmitido descrito = Descrever(recibo, fracao.Designacao, fracao.Andar);

        byte[] desenhado = desenhador.Desenhar(await ParaImprimirAsync(condominio, descrito, ct));

        PdfDoRecibo? pdf = await db.PdfsDosRecibos.SingleOrDefaultAsync(p => p.PagamentoId == recibo.Id, ct);
        // A receipt with no stored PDF gets one here. The correction is then recorded on it like
        // on any other.
        if (pdf is null)
        {
            pdf = new PdfDoRecibo(recibo.Id, condominio.Id, desenhado, relogio.Agora);
            db.PdfsDosRecibos.Add(pdf);
        }

        pdf.GuardarCorreccao(desenhado, relogio.Agora);

        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateConcurrencyException)
        {
            throw new PedidoEmConflito("O recibo foi alterado entretanto. Recarregue e tente de novo.");
        }

        return descrito;
    }

    public async Task<ConfiguracaoDosRecibos> ConfiguracaoAsync(CancellationToken ct = default)
    {
        DadosDosRecibos? dados = await db.DadosDosRecibos.AsNoTracking().SingleOrDefaultAsync(ct);
        Iban? iban = await IbanAsync(ct);

        return Descrever(dados, iban);
    }

    public async Task<ConfiguracaoDosRecibos> ConfigurarAsync(PedidoDeConfiguracaoDosRecibos pedido, CancellationToken ct = default)
    {
        Iban? iban = await IbanAsync(ct);
        string? origem = MensagemDePagamentoDeOrigem(iban);

        return await AlterarDadosAsync(d =>
        {
            d.Alterar(pedido.Email, pedido.NomeDoAdministrador);
            // The default texts are passed along, presumably so the stored data can tell a changed
            // text from the default one.
            d.AlterarMensagens(pedido.MensagemDePagamento, origem, pedido.MensagemAoCondomino, MensagemAoCondominoDeOrigem);
        }, ct);
    }

    /// <summary>
    /// O IBAN do condomínio escolhido, se o tiver.
    /// </summary>
    private async Task<Iban?> IbanAsync(CancellationToken ct) =>
        await db.Condominios.AsNoTracking().Where(c => c.Id == condominioAtual.Id).Select(c => c.Iban).SingleOrDefaultAsync(ct);

    public Task<ConfiguracaoDosRecibos> GuardarAssinaturaAsync(PedidoDeAssinatura pedido, CancellationToken ct = default)
    {
        byte[] imagem;

        try
        {
            // A text that is not valid Base64 becomes a request error rather than a server error.
            imagem = Convert.FromBase64String(pedido.ImagemEmBase64);
        }
        catch (FormatException)
        {
            throw new PedidoInvalido("A imagem da assinatura não chegou inteira. Tente de novo.");
        }

        return AlterarDadosAsync(d => d.GuardarAssinatura(imagem, pedido.TipoDeImagem), ct);
    }

    public Task<ConfiguracaoDosRecibos> RemoverAssinaturaAsync(CancellationToken ct = default) =>
        AlterarDadosAsync(d => d.RemoverAssinatura(), ct);

    public async Task<(byte[] Imagem, string TipoDeConteudo)?> AssinaturaAsync(CancellationToken ct = default)
    {
        DadosDosRecibos? dados = await db.DadosDosRecibos.AsNoTracking().SingleOrDefaultAsync(ct);

        // A signature is returned only when both the image and its type are stored.
        return dados is { Assinatura: { } imagem, TipoDaAssinatura: { } tipo } ? (imagem, tipo) : null;
    }

    private async Task<ConfiguracaoDosRecibos> AlterarDadosAsync(Action<DadosDosRecibos> alteracao, CancellationToken ct)
    {
        if (condominioAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        DadosDosRecibos? dados = await db.DadosDosRecibos.SingleOrDefaultAsync(ct);

        // The settings row is created on first change, for the chosen condominium.
        if (dados is null)
        {
            dados = new DadosDosRecibos(condominioAtual.Id);
            db.DadosDosRecibos.Add(dados);
        }

        // Rules broken inside the change come back as request errors, and nothing is saved.
        Traducao.Traduzir(() => alteracao(dados));

        await db.SaveChangesAsync(ct);

        Iban? iban = await IbanAsync(ct);

        return Descrever(dados, iban);
    }

    /// <summary>
    /// O que os recibos dizem, e o que diriam sem nada guardado.
    /// </summary>
    private static ConfiguracaoDosRecibos Descrever(DadosDosRecibos? dados, Iban? iban)
    {
        // Each field that was never stored falls back to its default text.
        string origem = MensagemDePagamentoDeOrigem(iban);

        return new ConfiguracaoDosRecibos(
            dados?.Email,
            dados?.NomeDoAdministrador,
            dados?.MensagemDePagamento ?? origem,
            dados?.MensagemAoCondomino ?? MensagemAoCondominoDeOrigem,
            dados?.Assinatura is not null,
            origem,
            MensagemAoCondominoDeOrigem);
    }

    /// <summary>
    /// A mensagem de pagamento de origem: com IBAN, ensina a pagar por transferência (e,
    /// para um IBAN português, dá também o NIB); sem ele, manda falar com a administração.
    /// </summary>
    internal static string MensagemDePagamentoDeOrigem(Iban? iban) =>
        iban is { } valido
            ? "Faça o seu pagamento por transferência bancária:\n\n" +
              (valido.Pais == "PT" ? $"NIB {EmGruposDeQuatro(valido.Valor[4..])}" + "\n" : "") +
              $"IBAN {valido.Formatado}"
            : "Fale com a administração para saber como pagar.";

    /// <summary>
    /// Chunk leaves the last group shorter when the length is not a multiple of four, so 21 digits
    /// become five groups of four and one of one.
    /// </summary>
    private static string EmGruposDeQuatro(string digitos) => string.Join(' ', digitos.Chunk(4).Select(g => new string(g)));

    public async Task<byte[]?> PdfAsync(Guid reciboId, CancellationToken ct = default)
    {
        // ObterAsync verifica que o recibo é do condomínio escolhido.
        ReciboEmitido? recibo = await ObterAsync(reciboId, ct);

        if (recibo is null)
        {
            return null;
        }

        // O PDF guardado é o que se entrega; só sem ele se desenha de novo.
        return await db.PdfsDosRecibos.AsNoTracking().SingleOrDefaultAsync(p => p.PagamentoId == reciboId, ct) is { Actual: { } pdf }
            ? pdf
            : await DesenharAsync(recibo, ct);
    }

    /// <summary>
    /// Desenha o PDF do recibo com os dados do condomínio escolhido.
    /// </summary>
    private async Task<byte[]> DesenharAsync(ReciboEmitido recibo, CancellationToken ct)
    {
        Condominio condominio = await db.Condominios.AsNoTracking().SingleAsync(c => c.Id == condominioAtual.Id, ct);

        return desenhador.Desenhar(await ParaImprimirAsync(condominio, recibo, ct));
    }

    private async Task<ReciboParaImprimir> ParaImprimirAsync(Condominio condominio, ReciboEmitido recibo, CancellationToken ct)
    {
        // A missing settings row prints the default texts, with no email, name or signature.
        DadosDosRecibos? dados = await db.DadosDosRecibos.AsNoTracking().SingleOrDefaultAsync(ct);

        return new ReciboParaImprimir(
            condominio.Nome,
            condominio.Morada,
            // O documento diz o NIF espaçado, como se lê; os dados guardam-no seguido.
            condominio.Nif is { } nif ? NifFormatado(nif.Valor) : null,
            recibo,
            dados?.Email,
            // Sem mensagem guardada, vale a de origem.
            dados?.MensagemDePagamento ?? MensagemDePagamentoDeOrigem(condominio.Iban),
            dados?.MensagemAoCondomino ?? MensagemAoCondominoDeOrigem,
            dados?.NomeDoAdministrador,
            dados?.Assinatura);
    }

    /// <summary>
    /// Only a nine-character NIF is spaced, as 123456789 to "123 456 789". Any other length is
    /// shown as stored.
    /// </summary>
    private static string NifFormatado(string nif) =>
        nif.Length != 9 ? nif : $"{nif[..3]} {nif[3..6]} {nif[6..]}";

    /// <summary>
    /// O nome do ficheiro do PDF: o ano e o número do recibo, a fracção, a que se refere
    /// e, se for o caso, que está anulado.
    /// </summary>
    internal static string NomeDoFicheiro(Pagamento recibo, string fracao)
    {
        // The number is padded to four digits, so 7 becomes 0007; from 10000 on it simply grows
        // longer.
        string nome = $"Rec{recibo.AnoDoRecibo}-{recibo.NumeroDoRecibo:0000} - Fracção {fracao}";

        if (recibo.Referente is not null)
        {
            nome += $" - {recibo.Referente}";
        }

        if (recibo.Anulado)
        {
            nome += " - ANULADO";
        }

        // O que é proibido num nome de ficheiro no Windows passa a hífen.
        char[] invalidos = "\\/:*?\"<>|".ToCharArray();

        // Control characters become a hyphen as well, so a line break in the reference cannot
        // split the name.
        return new string(nome.Select(c => invalidos.Contains(c) || char.IsControl(c) ? '-' : c).ToArray()) + ".pdf";
    }

    /// <summary>
    /// O último envio só o pedem a lista dos recibos do ano e a consulta de um recibo;
    /// sem ele, o recibo sai sem envio.
    /// </summary>
    private static ReciboEmitido Descrever(Pagamento recibo, string fracao, string andar, EnvioDeRecibo? ultimoEnvio = null)
    {
        return new ReciboEmitido(
            recibo.Id,
            recibo.Recibo,
            recibo.Data,
            recibo.FracaoId,
            fracao,
            recibo.NomeDoPagador,
            recibo.NifDoPagador,
            recibo.Valor,
            NomeDoModo(recibo.Modo),
            Conta.NomeDe(recibo.Conta),
            recibo.Referencia,
            [.. recibo.LinhasDoRecibo.Select(l => new LinhaDoReciboEmitido(l.Descricao, l.Valor))],
            recibo.Valor - recibo.LinhasDoRecibo.Sum(l => l.Valor),
            recibo.Anulado,
            recibo.MotivoDaAnulacao,
            [.. recibo.DividasEmAtraso.Select(l => new LinhaDoReciboEmitido(l.Descricao, l.Valor))],
            recibo.DataOriginal,
            recibo.DataCorrigidaEm,
            andar,
            NomeDoFicheiro(recibo, fracao),
            ultimoEnvio is null ? null : EnvioDeRecibos.Descrever(ultimoEnvio));
    }

    internal static string NomeDoModo(ModoDePagamento modo) => modo switch
    {
        ModoDePagamento.Transferencia => "Transferência",
        ModoDePagamento.Numerario => "Numerário",
        ModoDePagamento.Cheque => "Cheque",
        ModoDePagamento.DebitoDireto => "Débito directo",
        ModoDePagamento.MbWay => "MB WAY",
        _ => "Outro",
    };
}
