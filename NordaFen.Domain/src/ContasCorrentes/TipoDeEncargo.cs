/*
 * The kinds of charge on a current account; the catch-all Outro takes the value 99.
 */
namespace NordaFen.Domain.ContasCorrentes;

public enum TipoDeEncargo
{
    QuotaOrdinaria = 1,
    FundoDeReserva = 2,
    QuotaExtraordinaria = 3,
    Juros = 4,
    Seguro = 5,
    Outro = 99
}
