/*
 * Immutable request records describing a condominium: its identifying details, two dates, a
 * regime, optional quota settings, three required opening balances, and an optional per-year list
 * of earlier quota and reserve-fund values.
 */
namespace NordaFen.Contracts.Condominios;

public sealed record PedidoDeCondominio(
    string Nome,
    string Morada,
    string Nif,
    string Iban,
    DateOnly DataDeConstituicao,
    DateOnly DataDeArranque,
    string Regime,
    decimal? Quota,
    decimal? FundoDeReserva,
    decimal? PercentagemFundoReserva,
    decimal SaldoDepositosAOrdem,
    decimal SaldoFundoDeReserva,
    decimal SaldoCaixa,
    IReadOnlyList<ValorDeAnoAnterior>? ValoresAnteriores = null);

public sealed record ValorDeAnoAnterior(int Ano, decimal Quota, decimal FundoDeReserva);
