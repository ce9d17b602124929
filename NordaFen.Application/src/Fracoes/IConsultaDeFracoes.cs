using NordaFen.Contracts.Fracoes;

namespace NordaFen.Application.Fracoes;

/// <summary>As frações que o condomínio tem.</summary>
public interface IConsultaDeFracoes
{
    /// <summary>
    /// Lists the units of the building in the current request.
    /// </summary>
    Task<ListaDeFracoes> DoCondominioAtualAsync(CancellationToken ct = default);
}
