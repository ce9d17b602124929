namespace NordaFen.Shared.Componentes;

/// <summary>
/// Como arranca o ano de gestão: que período se traz pré-preenchido.
/// </summary>
public enum OpcaoDeArranque
{
    /// <summary>O ano em curso isolado.</summary>
    AnoCorrente,

    /// <summary>Desde o início do ano.</summary>
    DesdeOAno,

    /// <summary>Desde a constituição.</summary>
    DesdeAConstituicao,
}
