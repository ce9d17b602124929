using NordaFen.Contracts.ContasCorrentes;

namespace NordaFen.Application.ContasCorrentes;

/// <summary>
/// A chamada de quotização: lança o que cada fração deve nas suas contas-correntes.
/// </summary>
public interface IEmissorDeQuotas
{
    /// <summary>
    /// Posts the charge for each unit and returns the result of the issue.
    /// </summary>
    Task<RespostaDaEmissao> EmitirAsync(PedidoDeEmissaoDeQuotas pedido, CancellationToken ct = default);
    /// <summary>
    /// Lists the issues already made, for the current building.
    /// </summary>
    Task<IReadOnlyList<EmissaoRegistada>> ListarAsync(CancellationToken ct = default);
}
