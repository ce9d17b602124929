namespace NordaFen.Domain.Assembleias;

public enum EstadoDaAssembleia
{
    /// <summary>
    /// Starts at 1, so an unset 0 state is not a valid state.
    /// </summary>
    Convocada = 1,
    Realizada = 2, // teve quórum; a partir daqui já não se anula
    Anulada = 3
}
