/*
 * Enumerates three states, Enviado, Falhou and SemEmail, numbered from 1 so a default zero value
 * matches none.
 */
namespace NordaFen.Infrastructure.Recibos;

public enum EstadoDoEnvio
{
    Enviado = 1,
    Falhou = 2,
    SemEmail = 3
}
