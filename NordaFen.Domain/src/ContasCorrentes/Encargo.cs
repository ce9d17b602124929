using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

namespace NordaFen.Domain.ContasCorrentes;

/// <summary>Um débito de uma fração: quota, fundo de reserva, multa ou rateio extraordinário.</summary>
public sealed class Encargo : Entidade, IDeCondominio
{
    private Encargo() { } // EF Core

    private Encargo(
        Fracao fracao,
        TipoDeEncargo tipo,
        string descricao,
        decimal valor,
        DateOnly dataDeEmissao,
        DateOnly dataDeVencimento,
        PeriodoMensal? periodo = null)
    {
        // Zero or negative values are refused. A charge that would come to nothing is left out by
        // the caller instead.
        if (valor <= 0)
            throw new ArgumentOutOfRangeException(nameof(valor), valor, "Um encargo tem de ter valor positivo.");
        if (string.IsNullOrWhiteSpace(descricao))
            throw new ArgumentException("A descrição do encargo é obrigatória.", nameof(descricao));
        if (dataDeVencimento < dataDeEmissao)
            throw new ArgumentException("O vencimento não pode ser anterior à emissão.", nameof(dataDeVencimento));

        CondominioId = fracao.CondominioId;
        FracaoId = fracao.Id;
        Tipo = tipo;
        Descricao = descricao.Trim();
        // The value is kept in cents, half to even, so 10.005 is stored as 10.00. Payments and
        // forgiveness are measured against this rounded value.
        Valor = decimal.Round(valor, 2, MidpointRounding.ToEven);
        DataDeEmissao = dataDeEmissao;
        DataDeVencimento = dataDeVencimento;
        Ano = periodo?.Ano;
        Mes = periodo?.Mes;
    }

    public Guid CondominioId { get; private set; }
    public Guid FracaoId { get; private set; }
    public Guid? EmissaoId { get; private set; }
    public Guid? SeguroId { get; private set; }

    /// <summary>
    /// O pagamento com que este encargo foi pago adiantado (<see cref="Antecipado"/>).
    /// </summary>
    public Guid? AntecipadoPorId { get; private set; }
    public TipoDeEncargo Tipo { get; private set; }
    public string Descricao { get; private set; } = null!;
    public int? Ano { get; private set; }
    public int? Mes { get; private set; }
    public PeriodoMensal? Periodo => Ano is { } ano && Mes is { } mes ? new PeriodoMensal(ano, mes) : null;

    /// <summary>Dívida de abertura: vem de antes do arranque da aplicação.</summary>
    public bool DeAbertura { get; private set; }
    public DateOnly DataDeEmissao { get; private set; }
    public DateOnly DataDeVencimento { get; private set; }
    public decimal Valor { get; private set; }
    public decimal ValorLiquidado { get; private set; }
    public bool Anulado { get; private set; }

    /// <summary>Parte do encargo que o condomínio desistiu de cobrar.</summary>
    public decimal ValorPerdoado { get; private set; }
    public DateOnly? PerdoadoEm { get; private set; }
    public string? MotivoDoPerdao { get; private set; }
    public bool Perdoado => ValorPerdoado > 0;

    /// <summary>O que o encargo vale para a conta: o valor menos o perdão; zero se anulado.</summary>
    public decimal ValorDevido => Anulado ? 0 : Valor - ValorPerdoado;

    /// <summary>Por liquidar: o que resta entre o valor, o que já foi pago e o perdão.</summary>
    public decimal PorLiquidar => Anulado ? 0 : Valor - ValorLiquidado - ValorPerdoado;

    public bool Liquidado => !Anulado && PorLiquidar == 0;

    /// <summary>Em atraso: por liquidar e vencido antes da data de hoje, passada como parâmetro.</summary>
    public bool EstaEmAtraso(DateOnly hoje) => PorLiquidar > 0 && hoje > DataDeVencimento;

    /// <summary>Dias de atraso à data passada como parâmetro (zero se ainda não venceu ou se está liquidado).</summary>
    public int DiasDeAtraso(DateOnly hoje) =>
        EstaEmAtraso(hoje) ? hoje.DayNumber - DataDeVencimento.DayNumber : 0;

    /// <summary>Emite um encargo com data explícita; a aplicação obtém a data de hoje a partir do relógio.</summary>
    public static Encargo Para(
        Fracao fracao,
        TipoDeEncargo tipo,
        string descricao,
        decimal valor,
        DateOnly dataDeEmissao,
        DateOnly dataDeVencimento,
        PeriodoMensal? periodo = null) =>
        new(fracao, tipo, descricao, valor, dataDeEmissao, dataDeVencimento, periodo);

    /// <summary>
    /// O pagamento adiantado de um mês de quota ou do fundo de reserva, como o encargo que fica
    /// na conta: emitido no primeiro dia do período, vencido no último e ligado ao recibo que o pagou.
    /// </summary>
    public static Encargo Antecipado(Fracao fracao, MesPorCobrar mes, Pagamento recibo)
    {
        if (mes.Tipo is not (TipoDeEncargo.QuotaOrdinaria or TipoDeEncargo.FundoDeReserva))
            throw new ArgumentException("Só a quota e o fundo de reserva se pagam adiantado.", nameof(mes));

        // The payment is due on the last day of the period, so an advance payment is never overdue
        // before its month ends.
        return new Encargo(fracao, mes.Tipo, mes.Descricao,
            mes.Valor, mes.Periodo.PrimeiroDia, mes.Periodo.UltimoDia, mes.Periodo)
        {
            AntecipadoPorId = recibo.Id
        };
    }

    /// <summary>
    /// Um débito que a fração trouxe de antes do arranque da aplicação. Com período, é emitido
    /// no primeiro dia dele e vence no último, ou na véspera do arranque se o período chegar até
    /// ele; sem período, é emitido e vence na véspera do arranque.
    /// </summary>
    public static Encargo DeAberturaPara(
        Fracao fracao,
        TipoDeEncargo tipo,
        string descricao,
        decimal valor,
        PeriodoMensal? periodo,
        DateOnly dataDeArranque)
    {
        // Only debts whose period starts before go-live are opening debts. Anything later is
        // issued through the monthly issue, so it is never counted twice.
        if (periodo is { } p && p.PrimeiroDia >= dataDeArranque)
            throw new ArgumentException(
                $"A dívida de {p} não é anterior ao arranque ({dataDeArranque:dd/MM/yyyy}): " +
                "o que é de depois emite-se pela aplicação.", nameof(periodo));

        var dia = dataDeArranque.AddDays(-1);
        // A period that runs into go-live falls due on the day before it. For example, March with
        // go-live on 15 March falls due on 14 March, so the debt is already overdue at go-live.
        var (emissao, vencimento) = periodo is { } pe
            ? (pe.PrimeiroDia, pe.UltimoDia < dataDeArranque ? pe.UltimoDia : dia)
            : (dia, dia);

        return new Encargo(fracao, tipo, descricao, valor, emissao, vencimento, periodo)
            { DeAbertura = true };
    }

    /// <summary>
    /// Corrige o valor de uma dívida de abertura. O valor não pode cair abaixo do já pago, nem
    /// se corrige uma dívida perdoada.
    /// </summary>
    public void CorrigirValorDeAbertura(decimal valor)
    {
        if (!DeAbertura)
            throw new InvalidOperationException(
                $"'{Descricao}' foi emitido pela aplicação; só as dívidas de abertura se corrigem assim.");
        if (valor <= 0)
            throw new ArgumentOutOfRangeException(nameof(valor), valor, "Uma dívida tem de ter valor positivo.");
        // A forgiven amount was taken from the old value. Changing the value while forgiven would
        // leave that amount inconsistent.
        if (Perdoado)
            throw new InvalidOperationException(
                $"'{Descricao}' foi perdoada. Desfaça o perdão antes de corrigir o valor.");
        // Payments already applied must still fit inside the new value, or PorLiquidar would go
        // negative.
        if (valor < ValorLiquidado)
            throw new InvalidOperationException(
                $"De '{Descricao}' já foram pagos {ValorLiquidado:N2} €; o valor não pode ficar abaixo disso.");

        Valor = decimal.Round(valor, 2, MidpointRounding.ToEven);
    }

    /// <summary>
    /// Um encargo com a parcela da fração, pela sua permilagem, de um encargo total do condomínio.
    /// </summary>
    public static Encargo QuotaPorPermilagem(
        Fracao fracao,
        TipoDeEncargo tipo,
        string descricao,
        decimal encargoTotalDoCondominio,
        DateOnly dataDeEmissao,
        DateOnly dataDeVencimento) =>
        new(fracao, tipo, descricao, fracao.QuotaDe(encargoTotalDoCondominio), dataDeEmissao, dataDeVencimento);

    /// <summary>Associa o encargo à emissão que o gerou. Chamado pelo agregado, não pela aplicação.</summary>
    internal void PertenceA(EmissaoDeQuotas emissao) => EmissaoId = emissao.Id;

    /// <summary>
    /// Associa o encargo ao seguro cujo prémio reparte. Chama-o o agregado, não a aplicação.
    /// </summary>
    internal void PertenceAoSeguro(SeguroAnual seguro) => SeguroId = seguro.Id;

    /// <summary>Acumula uma liquidação. Só a conta corrente, com os pagamentos na mão, é que liquida.</summary>
    internal void Liquidar(decimal valor)
    {
        if (Anulado) throw new InvalidOperationException(
            $"O encargo '{Descricao}' está anulado e não recebe pagamentos.");
        if (valor <= 0) throw new ArgumentOutOfRangeException(nameof(valor), valor, "A liquidação tem de ser positiva.");
        // Paying beyond what is still owed is refused, so PorLiquidar never drops below zero.
        if (valor > PorLiquidar) throw new InvalidOperationException(
            $"A liquidação de {valor:N2} excede os {PorLiquidar:N2} por liquidar do encargo '{Descricao}'.");

        ValorLiquidado += valor;
    }

    /// <summary>Desfaz uma liquidação. Chamado pelo estorno do pagamento, pela conta-corrente.</summary>
    internal void DesfazerLiquidacao(decimal valor)
    {
        // The amount undone can never exceed what was paid, which keeps ValorLiquidado at zero or
        // more.
        if (valor <= 0 || valor > ValorLiquidado)
            throw new ArgumentOutOfRangeException(nameof(valor), valor, "Não se pode desfazer mais do que o que foi liquidado.");

        ValorLiquidado -= valor;
    }

    /// <summary>
    /// Perdoa tudo o que falta pagar do encargo: a conta deixa de o reclamar. O motivo e a
    /// data ficam registados.
    /// </summary>
    public void Perdoar(string motivo, DateOnly dia)
    {
        if (Anulado) throw new InvalidOperationException(
            $"O encargo '{Descricao}' está anulado; não há nada a perdoar.");
        if (string.IsNullOrWhiteSpace(motivo))
            throw new ArgumentException("Indique porque se perdoa a dívida.", nameof(motivo));
        // When nothing is left to pay, the charge keeps Perdoado false. DesfazerPerdao then stays
        // unavailable.
        if (PorLiquidar <= 0)
            throw new InvalidOperationException($"'{Descricao}' não tem nada por pagar.");

        // Only what is still unpaid is forgiven. Payments already applied stay, and Valor minus
        // ValorLiquidado minus ValorPerdoado comes to zero.
        ValorPerdoado = PorLiquidar;
        PerdoadoEm = dia;
        MotivoDoPerdao = motivo.Trim();
    }

    /// <summary>
    /// Desfaz o perdão por inteiro: o valor perdoado volta a reclamar-se e o motivo e a data
    /// do perdão apagam-se.
    /// </summary>
    public void DesfazerPerdao()
    {
        if (!Perdoado) throw new InvalidOperationException($"'{Descricao}' não foi perdoada.");

        ValorPerdoado = 0;
        PerdoadoEm = null;
        MotivoDoPerdao = null;
    }

    /// <summary>Anula o encargo, se ainda nada dele foi liquidado.</summary>
    public void Anular()
    {
        // Cancelling is blocked while any payment is applied. After cancellation PorLiquidar reads
        // zero, so the applied payment would no longer be visible in the account.
        if (ValorLiquidado > 0)
            throw new InvalidOperationException(
                $"O encargo '{Descricao}' já tem {ValorLiquidado:N2} liquidados. Estorne o pagamento antes de anular.");
        // There is no method that undoes a cancellation. Once cancelled, the charge takes no
        // payments or forgiveness.
        Anulado = true;
    }
}
