using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Condominios;

/// <summary>
/// Parcela de um encargo correspondente a uma fracção.
/// </summary>
public sealed record ParcelaDoRateio(Fracao Fracao, decimal Valor);

/// <summary>
/// Rateio de encargos comuns pela permilagem de cada fracção.
/// </summary>
public static class RateioPorPermilagem
{
    /// <summary>
    /// Reparte <paramref name="total"/> pelas fracções, pela sua permilagem. Cada fracção entra com a sua parte
    /// teórica truncada à centésima; os centavos em falta são distribuídos pelos maiores restos, com desempate
    /// estável (designação da fracção), de forma reprodutível, preservando o total. Exige que as permilagens
    /// somem <see cref="Permilagem.TotalDoCondominio"/>.
    /// </summary>
    public static IReadOnlyList<ParcelaDoRateio> Distribuir(IReadOnlyList<Fracao> fracoes, decimal total)
    {
        if (fracoes.Count == 0)
        {
            throw new InvalidOperationException("Não há fracções para repartir o encargo.");
        }

        if (total <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(total), total, "O total a repartir tem de ser positivo.");
        }

        // The sum must be exactly 1000. With four-decimal permilagens, 999.9999 is also refused.
        var soma = fracoes.Sum(f => f.Permilagem.Valor);
        if (soma != Permilagem.TotalDoCondominio)
        {
            throw new InvalidOperationException(
                $"As permilagens somam {soma:0.####} em vez de {Permilagem.TotalDoCondominio}. " +
                $"Não há como repartir um encargo com justiça enquanto o título constitutivo não estiver fechado.");
        }

        // The permilagens add up to 1000, which is the divisor, so each unit gets permilagem/1000
        // of the total.
        return Repartir(fracoes, total, Permilagem.TotalDoCondominio);
    }

    private static IReadOnlyList<ParcelaDoRateio> Repartir(IReadOnlyList<Fracao> fracoes, decimal total, decimal divisor)
        => RepartirPor(fracoes, total, f => f.Permilagem.Valor, divisor);

    /// <summary>
    /// Reparte <paramref name="total"/> entre as fracções em proporção de <paramref name="peso"/>/<paramref name="divisor"/>,
    /// centavo a centavo: cada fracção entra com a sua parte truncada à centésima e os centavos em falta devolvem-se pelos
    /// maiores restos, com desempate pela designação.
    /// </summary>
    internal static IReadOnlyList<ParcelaDoRateio> RepartirPor(IReadOnlyList<Fracao> fracoes, decimal total, Func<Fracao, decimal> peso, decimal divisor)
    {
        // Worked example: 100.00 split by 333.3333, 333.3333 and 333.3334. The exact shares are
        // 33.33333, 33.33333 and 33.33334, each truncated to 33.33, totalling 99.99. The one
        // missing cent goes to the largest remainder, so the parts are 33.33, 33.33 and 33.34.
        var partes = fracoes
            .Select(f =>
            {
                var exacto = total * peso(f) / divisor;
                // Floor never exceeds the exact share, so the cents left over are never negative.
                var truncado = Math.Floor(exacto * 100m) / 100m; // a parcela real tem de ser um valor de centavos
                return (Fracao: f, Truncado: truncado, Resto: exacto - truncado);
            })
            .ToList();

        // Rounding here only absorbs decimal noise. The count is always below the number of units,
        // so each unit gets at most one extra cent.
        var centavosPorRepartir = (int)Math.Round(
            (total - partes.Sum(p => p.Truncado)) * 100m, 0, MidpointRounding.AwayFromZero);

        var favorecidas = partes
            .OrderByDescending(p => p.Resto)
            .ThenBy(p => p.Fracao.Designacao, StringComparer.Ordinal)
            .Take(centavosPorRepartir)
            .Select(p => p.Fracao.Id)
            .ToHashSet();

        // Output follows input order, not the sorted order used to pick the units that get a cent.
        return partes
            .Select(p => new ParcelaDoRateio(p.Fracao, favorecidas.Contains(p.Fracao.Id) ? p.Truncado + 0.01m : p.Truncado))
            .ToList();
    }
}
