/*
 * Two portal state strings; each value equals its identifier.
 */
namespace NordaFen.Contracts.Portal;

public static class EstadosNoPortal
{
    public const string Convidado = "Convidado";
    public const string Activo = "Activo";
}
