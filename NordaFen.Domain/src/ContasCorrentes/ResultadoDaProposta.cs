using NordaFen.Domain.Comum;

namespace NordaFen.Domain.ContasCorrentes;

/// <summary>
/// O valor de um recibo distribuído pelo que está em aberto da fracção — encargo a encargo, do
/// mais velho para o mais novo — e, se sobrar, por meses a cobrar, a seguir.
/// </summary>
public sealed record ResultadoDaProposta(IReadOnlyList<LinhaProposta> Linhas, decimal Credito);
