using NordaFen.Domain.Comum;

namespace NordaFen.Domain.ContasCorrentes;

/// <summary>
/// A regra de um recibo com excedente — a parte pura do balcão único.
/// </summary>
public static class PropostaDeRecibo
{
    /// <summary>
    /// Propõe a distribuição de um recibo.
    /// <para>
    /// <paramref name="emAberto"/> são os encargos da fracção; contam os não anulados e ainda por
    /// liquidar, do mais velho para o mais novo, em primeiro os de seguro; <paramref name="excluidos"/>
    /// são os que o operador desmarcar. O valor recebido liquida estes até se esgotar; o que sobrar
    /// gera um mês a cobrar por cada mês de <paramref name="mesesSeguintes"/>, e o que não couber em
    /// nenhum volta como crédito.
    /// </para>
    /// </summary>
    public static ResultadoDaProposta Propor(
        decimal valorRecebido,
        IEnumerable<Encargo> emAberto,
        IReadOnlySet<Guid> excluidos,
        IEnumerable<MesPorCobrar> mesesSeguintes)
    {
        // Zero or negative is rejected before anything is filtered, so every proposal distributes
        // a positive amount.
        if (valorRecebido <= 0m)
            throw new ArgumentOutOfRangeException(nameof(valorRecebido), valorRecebido, "O valor recebido tem de ser positivo.");

        // Filtrados uma vez, para as duas ordenações seguintes.
        var pendentes = emAberto.Where(e => !e.Anulado && e.PorLiquidar > 0m
                                            && !excluidos.Contains(e.Id)).ToList();

        // O seguro antes dos outros encargos.
        var naOrdemDoMes = pendentes.Where(e => e.Tipo == TipoDeEncargo.Seguro)
            .OrderBy(e => e.DataDeVencimento)
            .Concat(pendentes.Where(e => e.Tipo != TipoDeEncargo.Seguro)
                .OrderBy(e => e.DataDeVencimento).ThenBy(e => e.DataDeEmissao)
                .ThenBy(e => Pagamento.OrdemNoMes(e.Tipo)));

        var linhas = new List<LinhaProposta>();
        // Rounded once, banker's style, to cents: 10.005 becomes 10.00, 10.015 becomes 10.02; all
        // subtractions below then stay in cents.
        var porDistribuir = Math.Round(valorRecebido, 2, MidpointRounding.ToEven);

        foreach (var encargo in naOrdemDoMes)
        {
            // Stops as soon as the money runs out, so no line is ever proposed with zero applied.
            if (porDistribuir == 0m) break;
            // The last encargo reached may be paid only in part: 30.00 left against 45.00 por
            // liquidar gives a line of 30.00.
            var aplicar = Math.Min(porDistribuir, encargo.PorLiquidar);
            linhas.Add(new LinhaProposta(encargo.Id, encargo.Tipo, encargo.Descricao, encargo.Periodo,
                encargo.PorLiquidar, aplicar));
            porDistribuir -= aplicar;
        }

        // Months are only reached after every pending encargo is fully covered, since the first
        // loop only leaves money over when all were paid in full.
        foreach (var mes in mesesSeguintes)
        {
            if (porDistribuir == 0m) break;
            var criar = Math.Min(porDistribuir, mes.Valor);
            linhas.Add(new LinhaProposta(null, mes.Tipo, mes.Descricao, mes.Periodo, mes.Valor, criar));
            porDistribuir -= criar;
        }

        // What neither encargos nor months absorbed is returned as credit; it is zero whenever the
        // loops stopped on an exhausted amount.
        return new ResultadoDaProposta(linhas, porDistribuir);
    }
}
