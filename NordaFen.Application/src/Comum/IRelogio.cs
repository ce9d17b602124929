namespace NordaFen.Application.Comum;

/// <summary>Quando é "hoje". O domínio não deve perguntar à máquina.</summary>
public interface IRelogio
{
    /// <summary>
    /// The date to use as today. Taking it from here keeps tests and rules off the machine clock.
    /// </summary>
    DateOnly Hoje { get; }
    /// <summary>
    /// The current instant, with its offset.
    /// </summary>
    DateTimeOffset Agora { get; }
}
