namespace NordaFen.Domain.Assembleias;

/// <summary>Qual das duas convocações é a que reuniu o quórum.</summary>
public enum Convocacao
{
    /// <summary>
    /// Values start at 1, so the default 0 matches neither call and TemQuorum returns false.
    /// </summary>
    Primeira = 1,
    Segunda = 2
}
