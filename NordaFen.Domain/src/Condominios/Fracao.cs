using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Condominios;

/// <summary>
/// Uma fracção autónoma do condomínio, com a sua permilagem — a parte de cada fracção
/// relativamente ao total do condomínio. A soma das permilagens não passa de 1000.
/// </summary>
public sealed class Fracao : Entidade, IDeCondominio
{
    private readonly List<Titularidade> _titularidades = [];

    private Fracao() { } // ORM

    internal Fracao(Guid condominioId, string designacao, Permilagem permilagem, TipoFracao tipo,
                    string? andar = null, decimal? capitalSeguro = null)
    {
        CondominioId = condominioId;
        // The constructor uses the same validation and normalisation as later edits.
        Alterar(designacao, permilagem, tipo, andar, capitalSeguro);
    }

    public Guid CondominioId { get; private set; }

    /// <summary>Identificador da fracção no condomínio — 1.º ESQ, AP 5, 3º C, Loja B…</summary>
    public string Designacao { get; private set; }

    public string? Andar { get; private set; }
    public Permilagem Permilagem { get; private set; }
    public TipoFracao Tipo { get; private set; }

    /// <summary>
    /// Capital seguro para efeitos de seguro do condomínio, em euros. Sem capital (ou com zero)
    /// fica vazio.
    /// </summary>
    public decimal? CapitalSeguro { get; private set; }

    /// <summary>
    /// A null capital gives false, because lifted comparison with null is false.
    /// </summary>
    public bool AderenteAoSeguro => CapitalSeguro > 0m;

    public IReadOnlyList<Titularidade> Titularidades => _titularidades.OrderBy(t => t.Desde).ToList();

    /// <summary>Titular actual — nem todas as fracções o têm.</summary>
    public Titularidade? TitularidadeAtual => _titularidades.SingleOrDefault(t => t.EmCurso);

    /// <summary>Quem era titular num dia — o do histórico da titularidade; nunca o de hoje.</summary>
    public Guid? TitularEm(DateOnly dia) => _titularidades.SingleOrDefault(t => t.AbrangeO(dia))?.CondominoId;

    /// <summary>Quota mensal desta fracção para um encargo total (ex.: orçamento).</summary>
    public decimal QuotaDe(decimal encargoTotal) => Permilagem.RatearDe(encargoTotal);

    /// <summary>Muda o titular a partir de uma data; o titular anterior termina no dia anterior.</summary>
    internal Titularidade MudarDeTitular(Guid condominoId, DateOnly desde)
    {
        Titularidade? actual = TitularidadeAtual;
        if (actual is not null)
        {
            if (actual.CondominoId == condominoId)
                throw new InvalidOperationException($"Esse condómino já é o titular da fracção {Designacao}.");
            // The new entry must be strictly after the current owner's entry, so the closed period
            // ends on or after its own start.
            if (desde <= actual.Desde)
                throw new InvalidOperationException(
                    $"O titular actual da fracção {Designacao} entrou a {actual.Desde:dd/MM/yyyy}; " +
                    $"a mudança tem de ser posterior.");

            // The previous period ends the day before the new one starts, so there is neither a
            // gap nor an overlap.
            actual.Terminar(desde.AddDays(-1));
        }

        Titularidade nova = new(CondominioId, Id, condominoId, desde);
        _titularidades.Add(nova);
        return nova;
    }

    /// <summary>Acerta a data em que um titular entrou (edição do utilizador); o titular anterior, se houver, termina no dia anterior.</summary>
    internal Titularidade CorrigirEntrada(Guid titularidadeId, DateOnly desde)
    {
        // Neighbours are found in start-date order, not in the order of insertion.
        IReadOnlyList<Titularidade> ordenadas = Titularidades;
        int indice = ordenadas.ToList().FindIndex(t => t.Id == titularidadeId);
        if (indice < 0) throw new InvalidOperationException($"Essa titularidade não é da fracção {Designacao}.");

        Titularidade aCorrigir = ordenadas[indice];
        Titularidade? anterior = indice > 0 ? ordenadas[indice - 1] : null;
        Titularidade? seguinte = indice < ordenadas.Count - 1 ? ordenadas[indice + 1] : null;
        // The new date must stay strictly between the neighbours' entry dates. This keeps the
        // order and the closing of the previous period valid.
        if (anterior is not null && desde <= anterior.Desde)
            throw new InvalidOperationException(
                $"O titular anterior da fracção {Designacao} entrou a {anterior.Desde:dd/MM/yyyy}; " +
                "a data corrigida tem de ser posterior.");
        if (seguinte is not null && desde >= seguinte.Desde)
            throw new InvalidOperationException(
                $"O titular seguinte da fracção {Designacao} entrou a {seguinte.Desde:dd/MM/yyyy}; " +
                "a data corrigida tem de ser anterior.");

        aCorrigir.CorrigirEntrada(desde);
        // Only the previous period is moved. The corrected record's own end date stays as it was.
        anterior?.Terminar(desde.AddDays(-1));
        return aCorrigir;
    }

    /// <summary>Desfaz a ÚLTIMA mudança de titular: apaga-a e reabre a titularidade anterior.
    /// Sem mais do que isso.</summary>
    internal void DesfazerUltimaMudanca()
    {
        Titularidade actual = TitularidadeAtual
            ?? throw new InvalidOperationException($"A fracção {Designacao} não tem titular.");

        // The open record is removed for good, with no trace kept.
        _titularidades.Remove(actual);

        // The newest remaining record is reopened. If none remain, the unit is left with no owner.
        _titularidades.MaxBy(t => t.Desde)?.Reabrir();
    }

    public void AlterarTipo(TipoFracao tipo) => Tipo = tipo;

    internal void Alterar(string designacao, Permilagem permilagem, TipoFracao tipo, string? andar, decimal? capitalSeguro)
    {
        // Designation, tipo, share and floor are all replaced at once. The share is not checked
        // against 1000 here, so the callers must check it first.
        Designacao = !string.IsNullOrWhiteSpace(designacao) ? designacao.Trim() : throw new ArgumentException("A designação da fracção é obrigatória.", nameof(designacao));
        Permilagem = permilagem;
        Tipo = tipo;
        Andar = string.IsNullOrWhiteSpace(andar) ? null : andar.Trim();
        // Null and zero are both stored as null. Negative values throw, and anything else is
        // rounded to the cent.
        CapitalSeguro = capitalSeguro is null or 0m ? null :
            capitalSeguro.Value < 0m
                ? throw new ArgumentOutOfRangeException(nameof(capitalSeguro), capitalSeguro, "O capital seguro não pode ser negativo.")
                : decimal.Round(capitalSeguro.Value, 2, MidpointRounding.ToEven);
    }
}
