using NordaFen.Contracts.ContasCorrentes;

namespace NordaFen.Application.ContasCorrentes;

/// <summary>O aviso de cada condómino — "chamada de quotizações".</summary>
public interface IConsultaDeAvisos
{
    /// <summary>
    /// The notice for one unit within one issue. Both ids are needed.
    /// </summary>
    Task<AvisoDeCobranca> DoFracaoAsync(Guid emissaoId, Guid fracaoId, CancellationToken ct = default);
    /// <summary>
    /// Every notice of an issue, gathered for printing in one batch.
    /// </summary>
    Task<LoteDeAvisos> DaEmissaoAsync(Guid emissaoId, CancellationToken ct = default);
}
