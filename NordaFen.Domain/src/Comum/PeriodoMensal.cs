/*
 * A validated calendar month, with year 2000 to 2200 and month 1 to 12, that gives its first and
 * last days and steps one month forward or back through DateOnly arithmetic, ordering by year and
 * then month.
 */
namespace NordaFen.Domain.Comum;

/// <summary>
/// Um mês civil, usado como unidade de facturação e de prestação de contas.
/// A ordenação e a igualdade seguem ano e mês.
/// </summary>
public readonly record struct PeriodoMensal : IComparable<PeriodoMensal>, IEquatable<PeriodoMensal>
{
    private readonly int ano;
    private readonly int mes;

    public PeriodoMensal(int ano, int mes)
    {
        if (ano is < 2000 or > 2200)
        {
            throw new ArgumentOutOfRangeException(nameof(ano), ano, "Ano fora do intervalo aceitável.");
        }

        if (mes is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(mes), mes, "O mês tem de estar entre 1 e 12.");
        }

        this.ano = ano;
        this.mes = mes;
    }

    public int Ano => ano;
    public int Mes => mes;

    public DateOnly PrimeiroDia => new(Ano, Mes, 1);
    /// <summary>
    /// DaysInMonth accounts for leap years: 02/2024 ends on the 29th and 02/2023 on the 28th.
    /// </summary>
    public DateOnly UltimoDia => new(Ano, Mes, DateTime.DaysInMonth(Ano, Mes));

    public static PeriodoMensal De(DateOnly data) => new(data.Year, data.Month);

    /// <summary>
    /// Adding a month to the first day carries into the next year, so 12/2024 becomes 01/2025; from
    /// 12/2200 the constructor throws, because 2201 is out of range.
    /// </summary>
    public PeriodoMensal Seguinte() => De(PrimeiroDia.AddMonths(1));
    public PeriodoMensal Anterior() => De(PrimeiroDia.AddMonths(-1));

    public int CompareTo(PeriodoMensal outro)
    {
        if (Ano != outro.Ano)
        {
            return Ano.CompareTo(outro.Ano);
        }

        return Mes.CompareTo(outro.Mes);
    }

    public override string ToString() => $"{Mes:00}/{Ano}";
}
