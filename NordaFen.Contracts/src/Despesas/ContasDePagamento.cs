/*
 * Three payment account identifiers, identical in value to those in ContasDoCondominio.
 */
namespace NordaFen.Contracts.Despesas;

public static class ContasDePagamento
{
    public const string DepositosAOrdem = "DepositosAOrdem";
    public const string Caixa = "Caixa";
    public const string FundoComumDeReserva = "FundoComumDeReserva";
}
