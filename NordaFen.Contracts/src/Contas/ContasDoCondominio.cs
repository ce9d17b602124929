/*
 * Three account identifiers; the same strings as ContasDePagamento, in a different order.
 */
namespace NordaFen.Contracts.Contas;

public static class ContasDoCondominio
{
    public const string DepositosAOrdem = "DepositosAOrdem";
    public const string FundoComumDeReserva = "FundoComumDeReserva";
    public const string Caixa = "Caixa";
}
