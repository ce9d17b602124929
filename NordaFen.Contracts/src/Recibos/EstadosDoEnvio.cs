/*
 * Three send outcome strings; each value equals its identifier.
 */
namespace NordaFen.Contracts.Recibos;

public static class EstadosDoEnvio
{
    public const string Enviado = "Enviado";
    public const string Falhou = "Falhou";
    public const string SemEmail = "SemEmail";
}
