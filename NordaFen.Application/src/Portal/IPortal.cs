using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Portal;

namespace NordaFen.Application.Portal;

/// <summary>O que o condómino lê das suas frações no portal.</summary>
public interface IPortal
{
    /// <summary>
    /// The signed-in owner's portal. No owner id is passed, so it is always the caller's.
    /// </summary>
    Task<OMeuPortal> OMeuAsync(CancellationToken ct = default);
    /// <summary>
    /// A unit's statement in the portal, the same shape the back office uses.
    /// </summary>
    Task<ExtratoDaFracao> ExtratoAsync(Guid fracaoId, CancellationToken ct = default);

    /// <summary>O PDF do recibo — ou <c>null</c> se não há.</summary>
    Task<(byte[] Pdf, string NomeDoFicheiro)?> PdfDoReciboAsync(Guid reciboId, CancellationToken ct = default);
}
