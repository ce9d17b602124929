using NordaFen.Domain.Comum;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Domain.Condominos;

namespace NordaFen.Domain.Condominios;

/// <summary>
/// Um condomínio administrado pela firma: a propriedade em regime jurídico de propriedade horizontal,
/// com as fracções autónomas (e as suas permilagens), os titulares de cada uma e o encargo mensal.
///
/// Há dois regimes para o encargo mensal: o rateio pela permilagem e o valor fixo por fracção,
/// com uma tabela de valores por vigência.
/// </summary>
public sealed class Condominio : Entidade
{
    // Mínimo legal do fundo de reserva no regime de valor fixo, sobre a quota mensal.
    public const decimal MinimoDoFundoDeReserva = 0.10m; // 10%, em fracção

    private readonly List<Fracao> _fracoes = [];
    private readonly List<Conta> _contas = [];
    private readonly List<ValorDeQuota> _valoresDeQuota = [];

    private Condominio() { } // ORM

    public Condominio(string nome, string morada, string? nif = null)
    {
        Nome = NaoVazio(nome, nameof(nome));
        Morada = NaoVazio(morada, nameof(morada));
        DefinirNif(nif);

        // As contas existem desde o nascimento do condomínio; o saldo inicial é o que
        // existia à data em que o condomínio começou a ser administrado.
        foreach (TipoDeConta tipo in Enum.GetValues<TipoDeConta>())
            _contas.Add(new Conta(Id, tipo));
    }

    public string Nome { get; private set; }
    public string Morada { get; private set; }
    public Nif? Nif { get; private set; }

    /// <summary>Data de constituição, quando se conhece.</summary>
    public DateOnly? DataDeConstituicao { get; private set; }

    /// <summary>
    /// Início da aplicação no sistema: a partir da qual há movimentos a contabilizar e quotas a
    /// cobrar. É o dia da constituição ou o 1 de Janeiro de um ano.
    /// </summary>
    public DateOnly? DataDeArranque { get; private set; }
    public Iban? Iban { get; private set; }

    public IReadOnlyList<Fracao> Fracoes => _fracoes;
    public IReadOnlyList<Conta> Contas => _contas;

    /// <summary>
    /// A tabela de valores de quota: no regime de valor fixo, um valor por vigência, da mais antiga
    /// para a mais recente. Vazia no regime pela permilagem.
    /// </summary>
    public IReadOnlyList<ValorDeQuota> ValoresDeQuota =>
        _valoresDeQuota.OrderBy(v => v.Desde).ToList();

    /// <summary>
    /// With no units this returns the default Permilagem instead of a sum over an empty list.
    /// </summary>
    public Permilagem PermilagemAtribuida => _fracoes.Count == 0
        ? default
        : new Permilagem(_fracoes.Sum(f => f.Permilagem.Valor));

    /// <summary>As permilagens estão fechadas quando há fracções e somam exactamente 1000 ‰.</summary>
    public bool PermilagensFechadas => _fracoes.Count > 0 && _fracoes.Sum(f => f.Permilagem.Valor) == Permilagem.TotalDoCondominio;

    public void AlterarIdentificacao(string nome, string morada)
    {
        Nome = NaoVazio(nome, nameof(nome));
        Morada = NaoVazio(morada, nameof(morada));
    }

    /// <summary>
    /// Define a constituição e o arranque: a aplicação começa no dia da constituição ou a 1 de Janeiro
    /// de um ano, nunca antes de o condomínio existir.
    /// </summary>
    public void DefinirDatas(DateOnly dataDeConstituicao, DateOnly dataDeArranque)
    {
        // The start may equal the foundation date, but may not come before it.
        if (dataDeArranque < dataDeConstituicao)
            throw new ArgumentException(
                $"A aplicação não pode começar ({dataDeArranque:dd/MM/yyyy}) antes de o condomínio " +
                $"existir ({dataDeConstituicao:dd/MM/yyyy}).",
                nameof(dataDeArranque));

        bool primeiroDeJaneiro = dataDeArranque.Day == 1 && dataDeArranque.Month == 1;
        // A start on 1 January passes whatever the foundation date is. Any other start must fall
        // exactly on the foundation day.
        if (!primeiroDeJaneiro && dataDeArranque != dataDeConstituicao)
            throw new ArgumentException(
                "A aplicação começa a 1 de Janeiro de um ano ou no dia da constituição do condomínio.",
                nameof(dataDeArranque));

        // Both dates are set only after both checks pass, so a refused call changes neither.
        DataDeConstituicao = dataDeConstituicao;
        DataDeArranque = dataDeArranque;
    }

    // ───────────────────────────── Fracções ─────────────────────────────

    public Fracao AdicionarFracao(string designacao, Permilagem permilagem, TipoFracao tipo = TipoFracao.Habitacao,
                                  string? andar = null, decimal? capitalSeguro = null)
    {
        // Both checks run before the unit is built, so a refused unit never enters the list.
        GarantirDesignacaoLivre(designacao);
        GarantirPermilagemCabe(permilagem);

        Fracao fracao = new(Id, designacao, permilagem, tipo, andar, capitalSeguro);
        _fracoes.Add(fracao);
        return fracao;
    }

    /// <summary>
    /// Altera o identificador, o andar e a permilagem de uma fracção. A soma das permilagens
    /// NÃO pode passar de 1000 ‰ e a designação não pode repetir a de outra fracção.
    /// </summary>
    public Fracao AlterarFracao(Guid fracaoId, string designacao, Permilagem permilagem, TipoFracao tipo,
                                string? andar, decimal? capitalSeguro)
    {
        Fracao fracao = FracaoOuLevanta(fracaoId);

        // The unit being changed is left out of both checks, so it can keep its own designation
        // and share.
        GarantirDesignacaoLivre(designacao, excepto: fracao);
        GarantirPermilagemCabe(permilagem, excepto: fracao);

        fracao.Alterar(designacao, permilagem, tipo, andar, capitalSeguro);
        return fracao;
    }

    public void RemoverFracao(Guid fracaoId)
    {
        // Removal does not check for a history of owners. The unit and its ownership records leave
        // the list together.
        _fracoes.Remove(FracaoOuLevanta(fracaoId));
    }

    // ──────────────────────────── Titulares ────────────────────────────

    /// <summary>
    /// Atribui à fracção o titular actual a partir de uma data. Se a fracção já tinha titular
    /// (por exemplo, uma compra de um condómino a outro), a titularidade anterior encerra no dia
    /// anterior — remodelação sem perda da história.
    /// </summary>
    public Titularidade AtribuirTitular(Guid fracaoId, Condomino condomino, DateOnly desde)
    {
        // The owner must belong to this building. This keeps owners from one condominium out of
        // another's units.
        if (condomino.CondominioId != Id)
            throw new InvalidOperationException("O condómino não pertence a este condomínio.");

        return FracaoOuLevanta(fracaoId).MudarDeTitular(condomino.Id, desde);
    }

    /// <summary>Acerta a data em que um titular entrou: o titular anterior, se houver, termina no dia anterior.</summary>
    public Titularidade CorrigirEntradaDeTitular(Guid fracaoId, Guid titularidadeId, DateOnly desde)
        => FracaoOuLevanta(fracaoId).CorrigirEntrada(titularidadeId, desde);

    /// <summary>Desfaz a última mudança: apaga-a e reabre a titularidade anterior. Sem mais do que isso.</summary>
    public void DesfazerUltimaMudancaDeTitular(Guid fracaoId)
        => FracaoOuLevanta(fracaoId).DesfazerUltimaMudanca();

    // ───────────────────────────── Contas ─────────────────────────────

    /// <summary>Conta pelo tipo — existem sempre todas, criadas com o condomínio.</summary>
    public Conta Conta(TipoDeConta tipo) => _contas.Single(c => c.Tipo == tipo);

    /// <summary>Saldo inicial de uma conta: a tesouraria que já existia quando o condomínio entrou no sistema.</summary>
    public void DefinirSaldoInicial(TipoDeConta tipo, decimal saldo) => Conta(tipo).DefinirSaldoInicial(saldo);

    // ──────────────────────── Fundo de reserva ────────────────────────

    /// <summary>
    /// Parte do saldo da Conta de Depósitos à Ordem no arranque que pertence ao fundo de reserva,
    /// acertada ao cêntimo.
    /// </summary>
    public decimal FundoDeReservaNaDoNoArranque { get; private set; }

    public void DefinirFundoDeReservaNaDoNoArranque(decimal valor)
    {
        if (valor < 0m)
            throw new ArgumentOutOfRangeException(nameof(valor), valor, "O fundo de reserva na DO não pode ser negativo.");

        // O fundo nunca pode ser mais do que o saldo que a DO tinha no arranque.
        decimal doNoArranque = Conta(TipoDeConta.DepositosAOrdem).SaldoInicial;
        // The check uses the DO opening balance at the time of the call. A later change to that
        // balance does not check this value again.
        if (valor > doNoArranque)
            throw new ArgumentException(
                $"A DO só tinha {doNoArranque:N2} € no arranque: o fundo de reserva nela não pode ser mais do que isso.",
                nameof(valor));

        // The amount is rounded to the cent with banker's rounding, like the account balances. For
        // example, 12.345 becomes 12.34.
        FundoDeReservaNaDoNoArranque = decimal.Round(valor, 2, MidpointRounding.ToEven);
    }

    // ─────────────────────────── Quota ───────────────────────────

    /// <summary>
    /// Adopta o regime de valor fixo a partir de uma data (primeiro dia do mês em que entra em
    /// vigor). Os valores com vigência posterior a essa data saem da tabela; re-chamar com a
    /// mesma data corrige o valor já fixado em vez de o empilhar.
    /// </summary>
    public ValorDeQuota AdoptarQuotaFixa(DateOnly desde, decimal quota, decimal fundoDeReserva)
    {
        // Um valor já fixado à mesma data corrige-se em vez de se criar outro.
        ValorDeQuota? mesma = _valoresDeQuota.SingleOrDefault(v => v.Desde == desde);
        // When a value already exists for this date it is corrected in place and returned, so no
        // duplicate date ever enters the table and the entity keeps its identity.
        ValorDeQuota valor = mesma ?? new ValorDeQuota(Id, desde, quota, fundoDeReserva);
        mesma?.Corrigir(quota, fundoDeReserva);

        // Os valores com vigência posterior deixam de valer.
        _valoresDeQuota.RemoveAll(v => v.Desde > desde);
        if (mesma is null) _valoresDeQuota.Add(valor);
        // Adopting a fixed value always switches the regime, even from the permilagem regime.
        Regime = RegimeDeQuotas.ValorFixo;
        return valor;
    }

    /// <summary>
    /// Regista os valores de quota dos anos ANTERIORES ao arranque, no regime de valor fixo. Cada
    /// valor vigora a partir do 1.º de Janeiro do seu ano; os anos não podem repetir-se, têm de ser
    /// anteriores ao arranque e não anteriores à constituição. O mínimo legal do fundo de reserva
    /// não se exige a estes valores.
    /// </summary>
    public IReadOnlyList<ValorDeQuota> DefinirValoresAnteriores(IReadOnlyCollection<(int Ano, decimal Quota, decimal FundoDeReserva)> valores)
    {
        // An empty list passes every check, whatever the regime or start date, and only goes on to
        // the clean-up below.
        if (valores.Count > 0 && Regime != RegimeDeQuotas.ValorFixo)
            throw new InvalidOperationException(
                "Os valores de anos anteriores só se registam no regime de valor fixo; no rateio pela permilagem, o valor de cada fracção escreve-se na abertura.");
        DateOnly? arranque = DataDeArranque;
        // The start year is the upper bound for every year given, so it must be known before any
        // year can be checked.
        if (valores.Count > 0 && arranque is null)
            throw new InvalidOperationException("Defina primeiro a data de arranque.");
        // Duplicate years are refused before any change, so a failed call leaves the table
        // untouched.
        IGrouping<int, (int Ano, decimal Quota, decimal FundoDeReserva)>? repetido = valores.GroupBy(v => v.Ano).FirstOrDefault(g => g.Count() > 1);
        if (repetido is not null)
            throw new InvalidOperationException($"O ano {repetido.Key} aparece mais de uma vez.");
        foreach (var (ano, _, _) in valores)
        {
            // A year equal to the start year is refused. For example, with a start of 1 January
            // 2020, the years up to 2019 are accepted.
            if (ano >= arranque!.Value.Year)
                throw new InvalidOperationException($"O ano {ano} não é anterior ao arranque ({arranque:dd/MM/yyyy}); os valores desse ano são os do condomínio.");
            // The foundation date only bounds the years when it is known. Without it, any year
            // before the start is accepted.
            if (DataDeConstituicao is { } constituicao && ano < constituicao.Year)
                throw new InvalidOperationException($"O ano {ano} é anterior à constituição do condomínio ({constituicao:dd/MM/yyyy}).");
        }

        // Os valores anteriores ocupam o intervalo antes do ano do arranque.
        int anoDoArranque = arranque?.Year ?? int.MinValue;
        // Each year becomes a 1 January key. The duplicate check above keeps ToDictionary from
        // throwing.
        var pedidos = valores.ToDictionary(v => new DateOnly(v.Ano, 1, 1));
        // Os valores anteriores ao arranque que não vêm neste pedido saem por inteiro.
        _valoresDeQuota.RemoveAll(v => v.Desde.Year < anoDoArranque && !pedidos.ContainsKey(v.Desde));

        // Os pedidos corrigem o valor que já exista na mesma data ou criam um novo.
        List<ValorDeQuota> definidos = [];
        // Requests are handled in date order, so the returned list runs from oldest to newest.
        foreach (var (desde, (ano, quota, fundo)) in pedidos.OrderBy(p => p.Key))
        {
            ValorDeQuota? existente = _valoresDeQuota.SingleOrDefault(v => v.Desde == desde);
            // Values from before the start are stored without the legal reserve minimum, both when
            // corrected and when created.
            if (existente is not null) { existente.Corrigir(quota, fundo, exigirMinimoLegal: false); definidos.Add(existente); }
            else { ValorDeQuota novo = new(Id, desde, quota, fundo, exigirMinimoLegal: false); _valoresDeQuota.Add(novo); definidos.Add(novo); }
        }
        return definidos;
    }

    public void AdoptarRateioPorPermilagem(decimal percentagemFundoReserva)
    {
        // Volta ao regime por permilagem: a tabela de valores fixos é esvaziada e o fundo de
        // reserva passa a calcular-se à taxa indicada.
        DefinirFundoReserva(percentagemFundoReserva);
        // The fixed table is emptied, so ValoresDeQuota is empty in this regime. Going back to a
        // fixed value means adopting the values again.
        _valoresDeQuota.Clear();
        Regime = RegimeDeQuotas.PorPermilagem;
    }

    // O que falta cobrar, mês a mês, a partir do arranque e enquanto houver valor de quota em
    // vigor — derivado do estado, nunca guardado. Só no regime de valor fixo.
    public IEnumerable<MesPorCobrar> MesesPorCobrar(IReadOnlySet<(TipoDeEncargo Tipo, PeriodoMensal Mes)> jaCobrados)
    {
        // Começa no arranque, não na constituição, e cobre no máximo 120 meses.
        if (Regime == RegimeDeQuotas.ValorFixo && DataDeArranque is { } inicio)
        {
            // The first period is the month that holds the start date. The start is either 1
            // January or the foundation day.
            PeriodoMensal mes = PeriodoMensal.De(inicio);
            // The loop stops after 120 months at most, whatever the table holds. Each month still
            // unbilled yields up to two charges.
            for (int tentativa = 0; tentativa < 120; tentativa++)
            {
                // Every month looks up its value again, so a later vigência changes the amounts
                // from its first month on.
                ValorDeQuota? valores = QuotaFixaEm(mes.PrimeiroDia);
                // The first month with no value in force ends the whole list. If the earliest
                // vigência is after the start, nothing is listed.
                if (valores is null)
                    yield break;
                // Quota e fundo de reserva são encargos separados: cada um falta enquanto
                // não tiver sido cobrado para o mês.
                if (!jaCobrados.Contains((TipoDeEncargo.QuotaOrdinaria, mes)))
                    yield return new MesPorCobrar(TipoDeEncargo.QuotaOrdinaria, mes, valores.Quota);
                // A reserve portion of zero never produces a charge. The ordinary fee is always
                // listed while it is unbilled, because a fee is always positive.
                if (valores.FundoDeReserva > 0m && !jaCobrados.Contains((TipoDeEncargo.FundoDeReserva, mes)))
                    yield return new MesPorCobrar(TipoDeEncargo.FundoDeReserva, mes, valores.FundoDeReserva);
                mes = mes.Seguinte();
            }
        }
    }

    /// <summary>O valor das quotas no primeiro dia de um mês: o do último que entrou em vigor na data ou antes.</summary>
    public ValorDeQuota? QuotaFixaEm(DateOnly dia)
        => _valoresDeQuota.Where(v => v.Desde <= dia).MaxBy(v => v.Desde);

    // ────────────────────── Identificação fiscal e bancária ──────────────────────

    /// <summary>Define o NIF do condomínio; vazio remove-o.</summary>
    public void DefinirNif(string? nif) => Nif = string.IsNullOrWhiteSpace(nif) ? null : Comum.Nif.Criar(nif);

    /// <summary>Define o IBAN do condomínio; vazio remove-o.</summary>
    public void DefinirIban(string? iban) => Iban = string.IsNullOrWhiteSpace(iban) ? null : Comum.Iban.Criar(iban);

    public void DefinirFundoReserva(decimal percentagem)
    {
        // The accepted range is 0.10 to 1 inclusive, where 1 means 100 %.
        if (percentagem < 0.10m || percentagem > 1m)
            throw new ArgumentOutOfRangeException(nameof(percentagem), percentagem, "O fundo comum de reserva não pode ser inferior a 10%.");

        PercentagemFundoReserva = percentagem;
    }

    /// <summary>
    /// Unless changed, the rate is the legal minimum of 10 %.
    /// </summary>
    public decimal PercentagemFundoReserva { get; private set; } = 0.10m;
    public RegimeDeQuotas Regime { get; private set; } = RegimeDeQuotas.PorPermilagem;

    private Fracao FracaoOuLevanta(Guid fracaoId)
        => _fracoes.SingleOrDefault(f => f.Id == fracaoId)
           ?? throw new InvalidOperationException("A fracção não existe neste condomínio.");

    /// <summary>
    /// Both the stored designations and the new one are trimmed, so " 1.º Esq " and "1.º ESQ" count
    /// as the same.
    /// </summary>
    private void GarantirDesignacaoLivre(string designacao, Fracao? excepto = null)
    {
        // Designação repetida confunde o rateio e as listagens; compara sem maiúsculas/minúsculas.
        bool repetida = _fracoes.Any(f => !ReferenceEquals(f, excepto) &&
            string.Equals(f.Designacao, designacao?.Trim(), StringComparison.OrdinalIgnoreCase));

        if (repetida)
            throw new InvalidOperationException($"Já existe a fracção '{designacao?.Trim()}' neste condomínio.");
    }

    private void GarantirPermilagemCabe(Permilagem permilagem, Fracao? excepto = null)
    {
        decimal jaAtribuida = _fracoes.Where(f => !ReferenceEquals(f, excepto)).Sum(f => f.Permilagem.Valor);
        decimal total = jaAtribuida + permilagem.Valor;

        // The total may reach exactly 1000 but not go past it. For example, 990 already assigned
        // plus 15 gives 1005, which is refused.
        if (total > Permilagem.TotalDoCondominio)
            throw new InvalidOperationException(
                $"As permilagens passariam a somar {total:0.####}, acima dos {Permilagem.TotalDoCondominio}.");
    }

    private static string NaoVazio(string valor, string campo)
        => string.IsNullOrWhiteSpace(valor) ? throw new ArgumentException($"O campo '{campo}' é obrigatório.", campo) : valor.Trim();
}
