namespace NordaFen.Contracts.Assembleias;

/// <summary>
/// Dados resumidos sobre a Assembleia numa listagem.
/// </summary>
public sealed record AssembleiaResumida(
    Guid Id,
    string Tipo,
    DateOnly Data,
    TimeOnly Hora,
    string Local,
    string Estado,
    int NumeroDePontos,
    decimal PermilagemPresente);
