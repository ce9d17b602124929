using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

namespace NordaFen.Domain.ContasCorrentes;

/// <summary>O que resultou de emitir um período: a nota agregadora e os encargos de cada fração.</summary>
public sealed record ResultadoDaEmissao(
    EmissaoDeQuotas Emissao,
    IReadOnlyList<Encargo> Encargos);

/// <summary>
/// A emissão das quotas de um período: o acto que põe no ar os débitos das frações.
/// Cada emissão agrega a quota de cada fração e a contribuição para o fundo de reserva,
/// repartidas pelo regime do condomínio (<see cref="RegimeDeQuotas"/>): por permilagem, sobre
/// o orçamento; ou por valor fixo, sobre os valores que a assembleia aprovou. O que ficou por
/// pagar antes do arranque regista-se à parte, como dívida de abertura
/// (<see cref="Encargo.DeAberturaPara"/>). A divisão e o agregamento são deste domínio, não da
/// aplicação.
/// </summary>
public sealed class EmissaoDeQuotas : Entidade, IDeCondominio
{
    private EmissaoDeQuotas() { }

    private EmissaoDeQuotas(
        Guid condominioId,
        PeriodoMensal periodo,
        decimal orcamentoMensal,
        decimal totalFundoDeReserva,
        DateOnly dataDeEmissao,
        DateOnly dataDeVencimento,
        int numeroDeEncargos)
    {
        CondominioId = condominioId;
        Ano = periodo.Ano;
        Mes = periodo.Mes;
        OrcamentoMensal = orcamentoMensal;
        TotalFundoDeReserva = totalFundoDeReserva;
        DataDeEmissao = dataDeEmissao;
        DataDeVencimento = dataDeVencimento;
        NumeroDeEncargos = numeroDeEncargos;
    }

    public Guid CondominioId { get; private set; }
    public int Ano { get; private set; }
    public int Mes { get; private set; }
    public DateOnly DataDeEmissao { get; private set; }
    public DateOnly DataDeVencimento { get; private set; }
    public decimal OrcamentoMensal { get; private set; }
    public decimal TotalFundoDeReserva { get; private set; }
    public int NumeroDeEncargos { get; private set; }

    public PeriodoMensal Periodo => new(Ano, Mes);

    /// <summary>Total emitido: o orçamento mais o fundo de reserva.</summary>
    public decimal TotalEmitido => OrcamentoMensal + TotalFundoDeReserva;

    /// <summary>
    /// Emite a nota de cobrança de um período num condomínio cujas quotas se repartem pela
    /// permilagem de cada fração. Faz, para cada fração, um encargo de quota e outro do fundo de
    /// reserva — na percentagem do condomínio, que pode ser zero, caso em que não há encargos do
    /// fundo —, ambos repartidos pela permilagem.
    /// </summary>
    public static ResultadoDaEmissao Emitir(
        Condominio condominio,
        PeriodoMensal periodo,
        decimal orcamentoMensal,
        DateOnly dataDeVencimento)
    {
        if (condominio.Regime != RegimeDeQuotas.PorPermilagem)
            throw new InvalidOperationException(
                "Este condomínio tem quota de valor fixo e a emissão a partir do orçamento não se lhe aplica.");

        if (orcamentoMensal <= 0)
            throw new ArgumentOutOfRangeException(nameof(orcamentoMensal), orcamentoMensal,
                "O orçamento mensal tem de ser positivo.");

        // The issue date is always the first day of the period, not the day the issue is run.
        var dataDeEmissao = periodo.PrimeiroDia;
        if (dataDeVencimento < dataDeEmissao)
            throw new ArgumentException(
                $"O vencimento ({dataDeVencimento:dd/MM/yyyy}) não pode ser anterior ao início do " +
                $"período ({dataDeEmissao:dd/MM/yyyy}).", nameof(dataDeVencimento));

        // Each share is rounded to cents inside the split, so the split is relied on to make the
        // shares sum to the budget exactly.
        var parcelas = RateioPorPermilagem.Distribuir(condominio.Fracoes, orcamentoMensal);

        // Rounded to cents before it is split, so the fund charges add up to the stored total. At
        // 1,250.00 € and a percentage of 0.10, the fund comes to 125.00 €; half-cents go to the
        // even cent.
        var totalFundoDeReserva = decimal.Round(
            orcamentoMensal * condominio.PercentagemFundoReserva, 2, MidpointRounding.ToEven);
        // With a zero percentage no fund charges are made at all, because Encargo rejects a zero
        // value.
        var parcelasDoFundo = totalFundoDeReserva > 0
            ? RateioPorPermilagem.Distribuir(condominio.Fracoes, totalFundoDeReserva)
            : [];

        var encargos = new List<Encargo>(parcelas.Count + parcelasDoFundo.Count);
        encargos.AddRange(parcelas.Select(p => Encargo.Para(
            p.Fracao, TipoDeEncargo.QuotaOrdinaria, $"Quota {periodo}",
            p.Valor, dataDeEmissao, dataDeVencimento, periodo)));
        encargos.AddRange(parcelasDoFundo.Select(p => Encargo.Para(
            p.Fracao, TipoDeEncargo.FundoDeReserva, $"Fundo de reserva {periodo}",
            p.Valor, dataDeEmissao, dataDeVencimento, periodo)));

        // The issue is built only after every charge exists, so a charge that throws on a bad
        // value leaves no issue behind.
        var emissao = new EmissaoDeQuotas(
            condominio.Id, periodo, orcamentoMensal, totalFundoDeReserva,
            dataDeEmissao, dataDeVencimento, encargos.Count);

        // Each charge is linked to the issue after the issue has its Id. The link is set here and
        // never by the application.
        foreach (var encargo in encargos)
            encargo.PertenceA(emissao);

        return new ResultadoDaEmissao(emissao, encargos);
    }

    /// <summary>
    /// Emite a nota de cobrança de um período num condomínio de valor fixo: cada fração é
    /// chamada pelos montantes em vigor no período — a quota e, se o condomínio pagar
    /// fundo de reserva, o fundo —, iguais para todas.
    /// <para>
    /// As frações que já têm encargo do tipo indicado em <paramref name="jaCobrados"/> não
    /// recebem outro desse tipo. Os períodos anteriores ao arranque não se emitem.
    /// </para>
    /// </summary>
    public static ResultadoDaEmissao EmitirValorFixo(
        Condominio condominio,
        PeriodoMensal periodo,
        DateOnly dataDeVencimento,
        IReadOnlyCollection<(Guid FracaoId, TipoDeEncargo Tipo)> jaCobrados)
    {
        if (condominio.Regime != RegimeDeQuotas.ValorFixo)
            throw new InvalidOperationException(
                "Este condomínio reparte o orçamento pela permilagem; as quotas saem do orçamento aprovado.");

        // Nada se emite antes do arranque. O que ficou por pagar antes já está registado, como
        // encargo de abertura (DeAberturaPara), e emiti-lo outra vez contaria as quotas duas vezes.
        if (condominio.DataDeArranque is { } arranque
            && periodo.PrimeiroDia < PeriodoMensal.De(arranque).PrimeiroDia)
        {
            throw new ArgumentException(
                $"{periodo} é anterior ao arranque ({arranque:dd/MM/yyyy}). " +
                "O que ficou por pagar antes dele regista-se na abertura.", nameof(periodo));
        }

        var dataDeEmissao = periodo.PrimeiroDia;
        if (dataDeVencimento < dataDeEmissao)
            throw new ArgumentException(
                $"O vencimento ({dataDeVencimento:dd/MM/yyyy}) não pode ser anterior ao início do " +
                $"período ({dataDeEmissao:dd/MM/yyyy}).", nameof(dataDeVencimento));

        // The amounts in force are looked up on the first day of the period, so a change in the
        // middle of the month applies from the next month.
        var montantes = condominio.QuotaFixaEm(dataDeEmissao)
            ?? throw new InvalidOperationException($"Não há valores de quota em vigor em {periodo}.");

        // Without units the issue would carry no charges. This is refused rather than recorded
        // empty.
        if (condominio.Fracoes.Count == 0)
            throw new InvalidOperationException("O condomínio não tem fracções registadas.");

        // A set makes each check per unit and type a lookup. Duplicate pairs in jaCobrados
        // collapse into one.
        var jaCobrado = jaCobrados.ToHashSet();
        var encargos = new List<Encargo>();

        // Sorting by designation with an ordinal comparison gives the charges the same order every
        // run, whatever order the collection holds.
        foreach (var fracao in condominio.Fracoes.OrderBy(f => f.Designacao, StringComparer.Ordinal))
        {
            // A unit already charged for this type in the period is skipped, so running the issue
            // again never bills it twice.
            if (!jaCobrado.Contains((fracao.Id, TipoDeEncargo.QuotaOrdinaria)))
            {
                encargos.Add(Encargo.Para(fracao, TipoDeEncargo.QuotaOrdinaria,
                    $"Quota {periodo}", montantes.Quota, dataDeEmissao, dataDeVencimento, periodo));
            }

            // A zero fund amount means the condominium pays no fund, and Encargo would reject the
            // zero anyway.
            if (montantes.FundoDeReserva > 0
                && !jaCobrado.Contains((fracao.Id, TipoDeEncargo.FundoDeReserva)))
            {
                encargos.Add(Encargo.Para(fracao, TipoDeEncargo.FundoDeReserva,
                    $"Fundo de reserva {periodo}", montantes.FundoDeReserva,
                    dataDeEmissao, dataDeVencimento, periodo));
            }
        }

        // In this regime the stored totals are what was actually charged, not an approved budget.
        // They exclude skipped units and can be zero if every unit was already billed.
        var emissao = new EmissaoDeQuotas(
            condominio.Id, periodo,
            orcamentoMensal: encargos.Where(e => e.Tipo == TipoDeEncargo.QuotaOrdinaria).Sum(e => e.Valor),
            totalFundoDeReserva: encargos.Where(e => e.Tipo == TipoDeEncargo.FundoDeReserva).Sum(e => e.Valor),
            dataDeEmissao, dataDeVencimento, encargos.Count);

        foreach (var encargo in encargos)
            encargo.PertenceA(emissao);

        return new ResultadoDaEmissao(emissao, encargos);
    }
}
