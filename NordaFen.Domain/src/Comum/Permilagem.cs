namespace NordaFen.Domain.Comum;

/// <summary>
/// Permilagem de uma fracção autónoma: a parte do condomínio que lhe cabe, em milésimas.
/// O total de um condomínio é mil; é por permilagem que se repartem encargos comuns e votos.
/// </summary>
public readonly record struct Permilagem : IComparable<Permilagem>, IEquatable<Permilagem>
{
    public const decimal TotalDoCondominio = 1000m;

    private readonly decimal valor;

    public decimal Valor => valor;

    /// <exception cref="ArgumentOutOfRangeException">Menor ou igual a zero, ou acima do total do condomínio.</exception>
    public Permilagem(decimal valor)
    {
        // A share of 0 is refused, so every unit weighs something. A single unit may hold the
        // whole 1000.
        if (valor <= 0m || valor > TotalDoCondominio)
        {
            throw new ArgumentOutOfRangeException(
                nameof(valor), valor, $"A permilagem tem de estar entre 0 (exclusive) e {TotalDoCondominio}.");
        }

        // quatro casas chegam para os regulamentos mais pormenorizados
        this.valor = decimal.Round(valor, 4, MidpointRounding.ToEven);
    }

    /// <summary>Parcela desta fracção numa importância (encargo comum, etc.), arredondada ao cêntimo.</summary>
    public decimal RatearDe(decimal total) => decimal.Round(
        total * Valor / TotalDoCondominio, 2, MidpointRounding.ToEven);

    public int CompareTo(Permilagem outra) => Valor.CompareTo(outra.Valor);

    public override string ToString() => $"{Valor:0.####} ‰";
}
