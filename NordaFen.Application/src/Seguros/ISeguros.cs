using NordaFen.Contracts.Seguros;

namespace NordaFen.Application.Seguros;

/// <summary>Os seguros do condomínio: a previsão e a emissão.</summary>
public interface ISeguros
{
    /// <summary>
    /// Lists the insurance policies that have been issued.
    /// </summary>
    Task<IReadOnlyList<SeguroEmitido>> ListarAsync(CancellationToken ct = default);

    /// <summary>Quanto custará o seguro a cada fração.</summary>
    Task<PrevisaoDoSeguro> PreverAsync(PedidoDePrevisaoDoSeguro pedido, CancellationToken ct = default);

    /// <summary>
    /// Emite o seguro.
    /// </summary>
    Task<SeguroEmitido> EmitirAsync(PedidoDeSeguro pedido, CancellationToken ct = default);

    /// <summary>
    /// Cancels an issued insurance policy and returns it.
    /// </summary>
    Task<SeguroEmitido> AnularAsync(Guid seguroId, CancellationToken ct = default);
}
