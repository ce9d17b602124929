/*
 * The use a fraction is put to; the catch-all Outro takes the value 99.
 */
namespace NordaFen.Domain.Condominios;

public enum TipoFracao
{
    Habitacao = 1,
    Comercio = 2,
    Garagem = 3,
    Arrecadacao = 4,
    Outro = 99
}
