namespace NordaFen.Domain.Condominios;

/// <summary>
/// Starts at 1, so an unset 0 is neither regime.
/// </summary>
public enum RegimeDeQuotas
{
    /// <summary>Permilagem — o regime que a grande maioria dos edifícios portugueses usa.</summary>
    PorPermilagem = 1,

    /// <summary>Valor fixo acordado.</summary>
    ValorFixo = 2
}
