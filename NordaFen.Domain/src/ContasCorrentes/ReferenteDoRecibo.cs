namespace NordaFen.Domain.ContasCorrentes;

/// <summary>
/// O texto do campo "referente" do recibo.
/// </summary>
/// <remarks>
/// Um só mês quando todos os encargos são do mesmo — "Novembro de 2005" — e o intervalo coberto
/// quando o recibo paga vários; sem mês, conta a descrição dos encargos.
/// </remarks>
public static class ReferenteDoRecibo
{
    private static readonly string[] Meses =
        ["Janeiro", "Fevereiro", "Março", "Abril", "Maio", "Junho", "Julho", "Agosto", "Setembro", "Outubro", "Novembro", "Dezembro"];

    public static string? De(IReadOnlyCollection<Encargo> encargos)
    {
        // Encargos without a período are ignored here; the descriptions only count when none has
        // one.
        var periodos = encargos.Where(e => e.Periodo != null).Select(e => e.Periodo!.Value).ToList();
        if (periodos.Count > 0)
        {
            var primeiro = periodos.Min();
            var ultimo = periodos.Max();
            if (primeiro == ultimo) return MesPorExtenso(primeiro);
            // Across years both ends carry their year: "Novembro de 2005 a Fevereiro de 2006".
            if (primeiro.Ano != ultimo.Ano) return $"{MesPorExtenso(primeiro)} a {MesPorExtenso(ultimo)}";
            // Within one year the year is written once, at the end: "Março a Junho de 2006".
            return $"{Meses[primeiro.Mes - 1]} a {MesPorExtenso(ultimo)}";
        }

        // Distinct keeps repeated descriptions from naming the same encargo twice; an empty
        // collection yields null.
        var descricoes = encargos.Select(e => e.Descricao).Distinct().ToList();
        return descricoes.Count switch
        {
            0 => null,
            1 => descricoes[0],
            2 => $"{descricoes[0]} e {descricoes[1]}",
            _ => $"{descricoes[0]} e outros",
        };
    }

    /// <summary>
    /// Mes is taken as 1 to 12; any other value falls outside the month table.
    /// </summary>
    public static string MesPorExtenso(Comum.PeriodoMensal periodo) =>
        $"{Meses[periodo.Mes - 1]} de {periodo.Ano}";
}
