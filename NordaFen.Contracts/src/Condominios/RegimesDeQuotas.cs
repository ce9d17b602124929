/*
 * String constants for two quota regimes; each value spells its identifier exactly.
 */
namespace NordaFen.Contracts.Condominios;

public static class RegimesDeQuotas
{
    public const string ValorFixo = "ValorFixo";
    public const string PorPermilagem = "PorPermilagem";
}
