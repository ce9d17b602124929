/*
 * Immutable record giving quota, reserve fund and monthly total from a start date.
 */
namespace NordaFen.Contracts.Condominios;

public sealed record VigenciaDeQuota(DateOnly Desde, decimal Quota, decimal FundoDeReserva, decimal TotalMensal);
