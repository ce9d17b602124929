/*
 * Two entry account identifiers, a subset of the strings in ContasDoCondominio.
 */
namespace NordaFen.Contracts.Recibos;

public static class ContasDeEntrada
{
    public const string DepositosAOrdem = "DepositosAOrdem";
    public const string Caixa = "Caixa";
}
