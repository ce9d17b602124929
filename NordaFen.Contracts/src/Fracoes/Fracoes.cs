/*
 * Records for fractions: FracaoResumo summaries grouped in ListaDeFracoes, plus PedidoDeFracao
 * carrying client-supplied fields.
 */
namespace NordaFen.Contracts.Fracoes;

/// <summary>
/// Only the first four fields are required; CodigoDoTipo defaults to "Habitacao", the others to
/// null.
/// </summary>
public sealed record FracaoResumo(
    Guid Id,
    string Designacao,
    decimal Permilagem,
    string Tipo,
    string? Andar = null,
    decimal? CapitalSeguro = null,
    string CodigoDoTipo = "Habitacao",
    Guid? TitularId = null,
    string? Titular = null);

public sealed record ListaDeFracoes(
    Guid CondominioId,
    string Condominio,
    decimal PermilagemAtribuida,
    bool PermilagensFechadas,
    IReadOnlyList<FracaoResumo> Fracoes);

public sealed record PedidoDeFracao(
    string Designacao,
    string? Andar,
    decimal Permilagem,
    string Tipo,
    decimal? CapitalSeguro);
