namespace NordaFen.Domain.Orcamentos;

using NordaFen.Domain.Comum;

/// <summary>
/// O orçamento anual do condomínio, no seu conteúdo essencial: o total que os condóminos
/// pagam por ano e a sua divisão por rubricas, que soma exactamente esse total.
///
/// Em Portugal o orçamento é aprovado em assembleia de condóminos, e é essa acta que
/// obriga os condóminos a pagarem.
/// </summary>
public sealed class Orcamento : Entidade, IDeCondominio
{
    private const int MesesDoAno = 12;

    private readonly List<RubricaDoOrcamento> _rubricas = [];

    private Orcamento()
    {
    }

    public Orcamento(Guid condominioId, int ano)
    {
        if (ano < 2000 || ano > 2200)
        {
            throw new ArgumentOutOfRangeException(nameof(ano), ano, "Ano fora do intervalo aceitável.");
        }

        CondominioId = condominioId;
        Ano = ano;
        Estado = EstadoDoOrcamento.Rascunho;
    }

    public Guid CondominioId { get; private set; }

    public int Ano { get; private set; }

    public EstadoDoOrcamento Estado { get; private set; }

    public DateOnly? DataDeAprovacao { get; private set; }

    public IReadOnlyList<RubricaDoOrcamento> Rubricas => _rubricas;

    /// <summary>Quanto os condóminos pagam por ano: a soma das rubricas.</summary>
    public decimal TotalAnual => _rubricas.Sum(r => r.ValorAnual);

    public bool Aprovado => Estado == EstadoDoOrcamento.Aprovado;

    public RubricaDoOrcamento AcrescentarRubrica(string descricao, decimal valorAnual)
    {
        GarantirQueEstaAberto();

        // The comparison ignores case, after trimming, so "Seguro" and " seguro " count as the
        // same line item.
        if (_rubricas.Any(r => string.Equals(r.Descricao, descricao.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException($"Já existe a rubrica '{descricao.Trim()}' neste orçamento.");
        }

        // The item takes this budget's Id. Once created it stays bound to this budget and cannot
        // be moved.
        var rubrica = new RubricaDoOrcamento(Id, descricao, valorAnual);
        _rubricas.Add(rubrica);
        return rubrica;
    }

    public void RemoverRubrica(Guid rubricaId)
    {
        GarantirQueEstaAberto();

        var rubrica = _rubricas.SingleOrDefault(r => r.Id == rubricaId)
            ?? throw new InvalidOperationException("A rubrica não existe neste orçamento.");

        _rubricas.Remove(rubrica);
    }

    /// <summary>Aprovado em assembleia: fica fixado e não se altera.</summary>
    public void Aprovar(DateOnly dataDaAssembleia)
    {
        // Approval happens only once. After it, GarantirQueEstaAberto blocks adding or removing
        // line items.
        if (Aprovado)
        {
            throw new InvalidOperationException($"O orçamento de {Ano} já está aprovado.");
        }

        // An empty budget would have a zero total and twelve zero monthly amounts, so it cannot be
        // approved.
        if (_rubricas.Count == 0)
        {
            throw new InvalidOperationException("Não se aprova um orçamento sem rubricas.");
        }

        Estado = EstadoDoOrcamento.Aprovado;
        DataDeAprovacao = dataDaAssembleia;
    }

    /// <summary>
    /// O montante de um mês: o total anual fraccionado ao cêntimo nos doze meses. Os doze
    /// montantes somam exactamente esse total — os cêntimos sobrantes contam nos primeiros meses.
    /// </summary>
    public decimal ValorDoMes(int mes)
    {
        if (mes is < 1 or > MesesDoAno)
        {
            throw new ArgumentOutOfRangeException(nameof(mes), mes, "O mês tem de estar entre 1 e 12.");
        }

        // The whole year is recomputed on each call, so the month's amount always follows the
        // current line items.
        return ValoresMensais()[mes - 1];
    }

    /// <summary>Os doze montantes do ano, somando <see cref="TotalAnual"/> ao cêntimo.</summary>
    public IReadOnlyList<decimal> ValoresMensais()
    {
        // Work in whole cents so that the split is exact. The line items are already rounded to
        // the cent, so this rounding only guards the conversion to long.
        var centimos = (long)decimal.Round(TotalAnual * 100m, 0, MidpointRounding.AwayFromZero);
        // Example: a total of 1000.05 is 100005 cents, which gives 8333 per month with 9 left
        // over. Months 1 to 9 get 83.34 and months 10 to 12 get 83.33, summing to 1000.05.
        var porMes = Math.DivRem(centimos, MesesDoAno, out var sobra);

        return Enumerable.Range(0, MesesDoAno)
            .Select(i => (porMes + (i < sobra ? 1 : 0)) / 100m)
            .ToList();
    }

    private void GarantirQueEstaAberto()
    {
        if (Aprovado)
        {
            throw new InvalidOperationException(
                $"O orçamento de {Ano} está aprovado e não pode ser alterado. " +
                "Uma alteração ao que foi votado exige nova assembleia.");
        }
    }
}
