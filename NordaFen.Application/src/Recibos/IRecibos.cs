using NordaFen.Contracts.Recibos;

namespace NordaFen.Application.Recibos;

/// <summary>Os recibos: a proposta, a emissão, a anulação e a configuração.</summary>
public interface IRecibos
{
    /// <summary>
    /// A proposta de recibo a partir do <paramref name="pedido"/>.
    /// </summary>
    Task<PropostaDeRecibo> ProporAsync(PedidoDePropostaDeRecibo pedido, CancellationToken ct = default);

    /// <summary>
    /// Issues the receipt from the request.
    /// </summary>
    Task<ReciboEmitido> EmitirAsync(PedidoDeRecibo pedido, CancellationToken ct = default);
    /// <summary>
    /// The receipts of the given year.
    /// </summary>
    Task<IReadOnlyList<ReciboEmitido>> DoAnoAsync(int ano, CancellationToken ct = default);
    /// <summary>
    /// A single receipt, by its id.
    /// </summary>
    Task<ReciboEmitido> ObterAsync(Guid reciboId, CancellationToken ct = default);

    /// <summary>Os recibos do condómino e das suas <paramref name="fracoes"/>.</summary>
    Task<IReadOnlyList<ReciboEmitido>> DoCondominoAsync(Guid condominoId, IReadOnlyCollection<Guid> fracoes, CancellationToken ct = default);

    /// <summary>
    /// Cancels the receipt, giving the reason in the request, and returns the receipt itself.
    /// </summary>
    Task<ReciboEmitido> AnularAsync(Guid reciboId, PedidoDeAnulacaoDeRecibo pedido, CancellationToken ct = default);
    /// <summary>
    /// Corrects only the receipt's date.
    /// </summary>
    Task<ReciboEmitido> CorrigirDataAsync(Guid reciboId, PedidoDeCorrecaoDeData pedido, CancellationToken ct = default);

    /// <summary>
    /// Forgives a charge, keyed by the charge and not by a receipt.
    /// </summary>
    Task PerdoarAsync(Guid encargoId, PedidoDePerdao pedido, CancellationToken ct = default);
    /// <summary>
    /// Takes back the forgiveness of the charge.
    /// </summary>
    Task DesfazerPerdaoAsync(Guid encargoId, CancellationToken ct = default);

    /// <summary>
    /// Reads the receipt settings.
    /// </summary>
    Task<ConfiguracaoDosRecibos> ConfiguracaoAsync(CancellationToken ct = default);
    /// <summary>
    /// Changes the receipt settings.
    /// </summary>
    Task<ConfiguracaoDosRecibos> ConfigurarAsync(PedidoDeConfiguracaoDosRecibos pedido, CancellationToken ct = default);
    /// <summary>
    /// Saves the signature that goes on the receipt.
    /// </summary>
    Task<ConfiguracaoDosRecibos> GuardarAssinaturaAsync(PedidoDeAssinatura pedido, CancellationToken ct = default);
    /// <summary>
    /// Removes the signature from the receipt settings.
    /// </summary>
    Task<ConfiguracaoDosRecibos> RemoverAssinaturaAsync(CancellationToken ct = default);

    /// <summary>A assinatura do condomínio para o PDF; <c>null</c> se não há nenhuma.</summary>
    Task<(byte[] Imagem, string TipoDeConteudo)?> AssinaturaAsync(CancellationToken ct = default);

    /// <summary>
    /// Unlike the portal version, this returns bytes with no null.
    /// </summary>
    Task<byte[]> PdfAsync(Guid reciboId, CancellationToken ct = default);
}
