using NordaFen.Contracts.Condominios;
using NordaFen.Contracts.Fracoes;

namespace NordaFen.Application.Condominios;

/// <summary>O condomínio seleccionado e as suas frações — a estrutura, não os condóminos.</summary>
public interface ICondominios
{
    /// <summary>Regista um condomínio em nome de quem o pediu.</summary>
    Task<CondominioCriado> CriarAsync(PedidoDeCondominio pedido, Guid utilizadorId, CancellationToken ct = default);

    /// <summary>
    /// Returns the building the current request is in. No id is passed.
    /// </summary>
    Task<CondominioDetalhado> AtualAsync(CancellationToken ct = default);
    /// <summary>
    /// Takes the same request as creation, so an edit sends every field again.
    /// </summary>
    Task<CondominioDetalhado> AlterarAsync(PedidoDeCondominio pedido, CancellationToken ct = default);

    /// <summary>
    /// Adds a unit to the current building.
    /// </summary>
    Task<FracaoResumo> AdicionarFracaoAsync(PedidoDeFracao pedido, CancellationToken ct = default);
    /// <summary>
    /// Changes a unit, using the same request as when it was added.
    /// </summary>
    Task<FracaoResumo> AlterarFracaoAsync(Guid fracaoId, PedidoDeFracao pedido, CancellationToken ct = default);
    /// <summary>
    /// Removes the unit and returns nothing.
    /// </summary>
    Task RemoverFracaoAsync(Guid fracaoId, CancellationToken ct = default);
}
