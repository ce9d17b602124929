using NordaFen.Contracts.Assembleias;

namespace NordaFen.Application.Assembleias;

/// <summary>A convocatória, a presença, a ordem do dia e as deliberações de uma assembleia.</summary>
public interface IAssembleias
{
    /// <summary>
    /// Returns a short form of every meeting, with no agenda, attendance or deliberations.
    /// </summary>
    Task<IReadOnlyList<AssembleiaResumida>> ListarAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the full meeting, the same shape that every change below hands back.
    /// </summary>
    Task<AssembleiaDetalhada> PorIdAsync(Guid assembleiaId, CancellationToken ct = default);
    /// <summary>
    /// Creates the meeting from the notice and returns it whole, so the caller needs no second
    /// read.
    /// </summary>
    Task<AssembleiaDetalhada> ConvocarAsync(PedidoDeConvocatoria pedido, CancellationToken ct = default);
    /// <summary>
    /// Adds an item to the agenda of the given meeting.
    /// </summary>
    Task<AssembleiaDetalhada> AcrescentarPontoAsync(Guid assembleiaId, PedidoDePonto pedido, CancellationToken ct = default);
    /// <summary>
    /// Records that a unit was present. Presence is kept per unit, not per person.
    /// </summary>
    Task<AssembleiaDetalhada> RegistarPresencaAsync(Guid assembleiaId, PedidoDePresenca pedido, CancellationToken ct = default);
    /// <summary>
    /// Takes a unit's presence back, keyed by the unit's id.
    /// </summary>
    Task<AssembleiaDetalhada> RetirarPresencaAsync(Guid assembleiaId, Guid fracaoId, CancellationToken ct = default);

    /// <summary>Dá a assembleia por realizada.</summary>
    Task<AssembleiaDetalhada> RealizarAsync(Guid assembleiaId, PedidoDeRealizacao pedido, CancellationToken ct = default);

    /// <summary>Regista a deliberação de um ponto da ordem do dia.</summary>
    Task<AssembleiaDetalhada> DeliberarAsync(Guid assembleiaId, PedidoDeDeliberacao pedido, CancellationToken ct = default);

    /// <summary>Regista o voto de uma fração numa deliberação.</summary>
    Task<AssembleiaDetalhada> VotarAsync(Guid assembleiaId, Guid deliberacaoId, PedidoDeVoto pedido, CancellationToken ct = default);

    /// <summary>Anula a assembleia.</summary>
    Task<AssembleiaDetalhada> AnularAsync(Guid assembleiaId, CancellationToken ct = default);
}
