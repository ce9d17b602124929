/*
 * String constants for three debt types; each value matches its own identifier.
 */
namespace NordaFen.Contracts.Abertura;

public static class TiposDeOutraDivida
{
    public const string Seguro = "Seguro";
    public const string QuotaExtraordinaria = "QuotaExtraordinaria";
    public const string Outro = "Outro";
}
