using NordaFen.Contracts.Condominios;

namespace NordaFen.Contracts.Abertura;

/// <summary>
/// Uma dívida concreta de uma fração no momento do go-live.
/// </summary>
/// <param name="Valor">Em euros, tipado <c>decimal</c>.</param>
/// <param name="ValorPago">Quantia já paga da dívida — um condómino pode estar a amortizar.</param>
public sealed record DividaDeAbertura(
    Guid Id,
    Guid FracaoId,
    string Fracao,
    string Tipo,
    string Descricao,
    string Periodo,
    decimal Valor,
    decimal ValorPago);

/// <summary>
/// O saldo inicial de uma conta contabilística no momento do go-live: a posição patrimonial de
/// partida da tesouraria no arranque do condomínio.
/// </summary>
/// <param name="Conta">Identificador da conta contabilística (ex.: <c>"Banco"</c>,
/// <c>"Fundo de reserva"</c>, <c>"Dívida à administração"</c>).</param>
/// <param name="Saldo">Em euros, tipado <c>decimal</c>.</param>
public sealed record SaldoDeAbertura(
    string Conta,
    decimal Saldo);

/// <summary>
/// A abertura do condomínio: tudo o que o <i>setup</i> de arranque leva num só passo.
/// </summary>
/// <param name="DataDeArranque">Data do go-live: o primeiro mês a emitir corresponde a este mês.
/// <c>null</c> significa que ainda não está definida.</param>
/// <param name="Vigencias">Uma data de início da quota por cada fração.</param>
/// <param name="Saldos">Saldos de abertura das contas contabilísticas.</param>
/// <param name="Dividas">Dívidas de abertura por fração.</param>
/// <param name="TotalEmDivida">Total da dívida de abertura.</param>
/// <param name="MesesPagos">Meses pagos antes do arranque — para a Matriz de Pagamentos.</param>
public sealed record AberturaDoCondominio(
    DateOnly? DataDeArranque,
    IReadOnlyList<VigenciaDeQuota> Vigencias,
    IReadOnlyList<SaldoDeAbertura> Saldos,
    IReadOnlyList<DividaDeAbertura> Dividas,
    decimal TotalEmDivida,
    IReadOnlyList<MesesPagosAntesDoArranque> MesesPagos);
