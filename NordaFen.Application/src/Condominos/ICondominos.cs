using NordaFen.Contracts.Condominos;

namespace NordaFen.Application.Condominos;

/// <summary>Quem são os condóminos do condomínio escolhido e em que frações estão.</summary>
public interface ICondominos
{
    /// <summary>
    /// Lists the owners of the current building, each with their units.
    /// </summary>
    Task<IReadOnlyList<CondominoRegistado>> DoCondominioAsync(CancellationToken ct = default);

    /// <summary>Regista um condómino por inteiro: pessoa, fração e titularidade de uma passada.</summary>
    Task<CondominoRegistado> RegistarAsync(PedidoDeRegistoDeCondomino pedido, CancellationToken ct = default);

    /// <summary>
    /// Edits the person's data. This takes a different request from registration, so units and
    /// ownership are changed by the ownership methods below.
    /// </summary>
    Task<CondominoRegistado> AlterarAsync(Guid condominoId, PedidoDeCondomino pedido, CancellationToken ct = default);

    /// <summary>Retira a pessoa do condomínio.</summary>
    Task RemoverAsync(Guid condominoId, CancellationToken ct = default);

    /// <summary>As titularidades da fração.</summary>
    Task<IReadOnlyList<TitularidadeDaFracao>> TitularidadesAsync(Guid fracaoId, CancellationToken ct = default);

    /// <summary>Troca o titular de uma fração.</summary>
    Task<IReadOnlyList<TitularidadeDaFracao>> MudarDeTitularAsync(Guid fracaoId, PedidoDeTitular pedido, CancellationToken ct = default);

    /// <summary>Corrige a entrada de uma titularidade da fração.</summary>
    Task<IReadOnlyList<TitularidadeDaFracao>> CorrigirEntradaAsync(Guid fracaoId, Guid titularidadeId, PedidoDeCorrecaoDeEntrada pedido, CancellationToken ct = default);

    /// <summary>Desfaz a última troca de titular da fração.</summary>
    Task<IReadOnlyList<TitularidadeDaFracao>> DesfazerUltimaMudancaAsync(Guid fracaoId, CancellationToken ct = default);
}
