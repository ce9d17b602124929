namespace NordaFen.Domain.Condominios;

/// <summary>
/// Rateio do prémio de seguro pelo capital seguro de cada fracção — espelho do
/// <see cref="RateioPorPermilagem"/>, com a mesma aritmética centavo a centavo, para o prémio global
/// ser pago pelo valor exacto que a seguradora emite.
/// </summary>
public static class RateioPorCapitalSeguro
{
    /// <summary>
    /// Reparte <paramref name="total"/> pelas fracções em proporção do capital seguro. Cada fracção entra com a sua parte
    /// teórica truncada à centésima; os centavos em falta são distribuídos pelos maiores restos, com desempate estável.
    /// Exige que o total seja positivo e que <em>todas</em> as fracções sejam aderentes ao seguro.
    /// </summary>
    public static IReadOnlyList<ParcelaDoRateio> Distribuir(IReadOnlyList<Fracao> fracoes, decimal total)
    {
        if (fracoes.Count == 0)
        {
            throw new InvalidOperationException("Não há fracções para repartir o prémio.");
        }

        if (total <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(total), total, "O prémio tem de ser positivo.");
        }

        // A single unit without insurance fails the whole split, rather than quietly being left
        // out.
        var semCapital = fracoes.FirstOrDefault(f => !f.AderenteAoSeguro);
        if (semCapital is not null)
        {
            throw new InvalidOperationException(
                $"A fracção {semCapital.Designacao} não tem capital seguro; não entra no rateio do seguro.");
        }

        // Insured capital is the weight, and the total capital is the divisor, so the shares
        // always add up to 1.
        var totalCapital = fracoes.Sum(f => f.CapitalSeguro!.Value);
        return RateioPorPermilagem.RepartirPor(fracoes, total, f => f.CapitalSeguro!.Value, totalCapital);
    }
}
