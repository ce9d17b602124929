/*
 * Enumerates two roles, Condomino and Administrador, numbered from 1 so a default zero value
 * matches neither.
 */
namespace NordaFen.Infrastructure.Autenticacao;

public enum PapelNoCondominio
{
    Condomino = 1,
    Administrador = 2
}
