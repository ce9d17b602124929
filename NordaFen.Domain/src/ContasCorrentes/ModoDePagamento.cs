/*
 * How a payment was made; the catch-all Outro takes the value 99.
 */
namespace NordaFen.Domain.ContasCorrentes;

public enum ModoDePagamento
{
    Transferencia = 1,
    Numerario = 2,
    Cheque = 3,
    DebitoDireto = 4,
    MbWay = 5,
    Outro = 99
}
