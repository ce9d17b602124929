using NordaFen.Domain.Condominios;

namespace NordaFen.Domain.ContasCorrentes;

/// <summary>
/// A emissão do seguro anual: o seguro e os encargos criados. <see cref="Encargos"/> é o que tem
/// de entrar na conta corrente de cada fracção.
/// </summary>
public sealed record ResultadoDoSeguro(SeguroAnual Seguro, IReadOnlyList<Encargo> Encargos);
