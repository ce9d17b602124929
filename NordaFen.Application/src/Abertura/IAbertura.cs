using NordaFen.Contracts.Abertura;

namespace NordaFen.Application.Abertura;

/// <summary>A abertura do condomínio: os meses que ficam por pagar antes do arranque, as dívidas<br/>
/// antigas de cada condómino, e os meses que já vêm pagos.</summary>
public interface IAbertura
{
    Task<AberturaDoCondominio> DoCondominioAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns a list because one request can open several months of debt.
    /// </summary>
    Task<IReadOnlyList<DividaDeAbertura>> AcrescentarMesesAsync(
        PedidoDeMesesEmDivida pedido,
        CancellationToken ct = default);

    Task<DividaDeAbertura> AcrescentarOutraAsync(
        PedidoDeOutraDivida pedido,
        CancellationToken ct = default);

    /// <summary>
    /// Addresses the charge by its id; the new amount comes in the request.
    /// </summary>
    Task<DividaDeAbertura> CorrigirValorAsync(
        Guid encargoId,
        PedidoDeValorDeDivida pedido,
        CancellationToken ct = default);

    Task RemoverAsync(Guid encargoId, CancellationToken ct = default);

    Task<MesesPagosAntesDoArranque> AcrescentarMesesPagosAsync(
        PedidoDeMesesPagos pedido,
        CancellationToken ct = default);

    /// <summary>
    /// Takes the payment id, not a charge id as RemoverAsync does.
    /// </summary>
    Task RemoverMesesPagosAsync(Guid pagamentoId, CancellationToken ct = default);
}
