/*
 * Builds the budget execution report for one year by loading the year's budget with its headings
 * and the year's non-cancelled expenses, then summing the expenses per heading in memory. Each
 * heading line carries the budgeted amount, the executed amount, the deviation (executed minus
 * budgeted) and a percentage. Expenses without a heading get one extra line only when their sum is
 * positive.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.Despesas;
using NordaFen.Contracts.Despesas;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Despesas;

/// <summary>
/// Orçado/real/desvio agrupados por rubrica. Carrega as despesas do ano
/// e agrupa em memória — o volume anual de um condomínio é pequeno (dezenas a
/// algumas centenas de despesas), e isto evita um GroupBy por rubrica em SQL.
/// </summary>
public sealed class ConsultaDeExecucao : IConsultaDeExecucao
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public ConsultaDeExecucao(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    public async Task<ExecucaoDoOrcamento?> DoAnoAsync(int ano, CancellationToken ct = default)
    {
        // With no current condominium the result is null, the same as when the year has no budget.
        if (_condominioAtual.Id == Guid.Empty)
        {
            return null;
        }

        // SingleOrDefaultAsync throws if more than one budget has this year.
        var orcamento = await _db.Orcamentos
            .AsNoTracking()
            .Include(o => o.Rubricas)
            .SingleOrDefaultAsync(o => o.Ano == ano, ct);

        if (orcamento is null)
        {
            return null;
        }

        // Cancelled expenses are left out here, so they count nowhere: not in the lines, the
        // totals or PorPagar.
        var despesas = await _db.Despesas
            .AsNoTracking()
            .Where(d => d.Data.Year == ano && !d.Anulada)
            .ToListAsync(ct);

        var linhas = orcamento.Rubricas
            .OrderBy(r => r.Descricao, StringComparer.CurrentCulture)
            .Select(rubrica =>
            {
                // Rescans the whole expense list for each heading, so the cost grows with headings
                // times expenses.
                var executado = despesas
                    .Where(d => d.RubricaId == rubrica.Id)
                    .Sum(d => d.Valor);

                return new LinhaDaExecucao(
                    rubrica.Id,
                    rubrica.Descricao,
                    rubrica.ValorAnual,
                    executado,
                    executado - rubrica.ValorAnual,
                    Percentagem(executado, rubrica.ValorAnual));
            })
            .ToList();

        // Despesas sem rubrica. Só há linha quando há execução — não se lista
        // o que está a zero simplesmente.
        var foraDoOrcamento = despesas
            .Where(d => d.RubricaId is null)
            .Sum(d => d.Valor);

        if (foraDoOrcamento > 0)
        {
            // With nothing budgeted, the deviation equals the amount spent and the percentage is
            // null.
            linhas.Add(new LinhaDaExecucao(
                null,
                "Fora do orçamento",
                0,
                foraDoOrcamento,
                foraDoOrcamento,
                null));
        }

        // The total includes expenses outside the budget and unpaid ones.
        var executadoTotal = despesas.Sum(d => d.Valor);

        return new ExecucaoDoOrcamento(
            ano,
            orcamento.Aprovado,
            orcamento.TotalAnual,
            executadoTotal,
            executadoTotal - orcamento.TotalAnual,
            ForaDoOrcamento: foraDoOrcamento,
            PorPagar: despesas.Where(d => !d.Paga).Sum(d => d.Valor),
            Linhas: linhas);
    }

    /// <summary>
    /// Returns null when nothing is budgeted, which avoids a decimal division by zero; 1250 spent
    /// on 1000 budgeted gives 125.0.
    /// </summary>
    private static decimal? Percentagem(decimal executado, decimal orcado)
    {
        return orcado == 0 ? null : Math.Round(executado / orcado * 100, 1);
    }
}
