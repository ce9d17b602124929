using NordaFen.Contracts.Recibos;

namespace NordaFen.Application.Recibos;

/// <summary>Manda o recibo ao condómino por e-mail.</summary>
public interface IEnvioDeRecibos
{
    /// <summary>
    /// The e-mail settings for receipts, including whether a receipt is sent when it is issued.
    /// </summary>
    Task<EstadoDoEmail> EstadoAsync(CancellationToken ct = default);

    /// <summary>Liga ou desliga o envio do recibo quando é emitido.</summary>
    Task<EstadoDoEmail> DefinirEnvioAoEmitirAsync(bool ligado, CancellationToken ct = default);

    /// <summary>Envia o recibo por e-mail ao condómino.</summary>
    Task<EnvioPorEmail> EnviarAsync(Guid reciboId, CancellationToken ct = default);
}
