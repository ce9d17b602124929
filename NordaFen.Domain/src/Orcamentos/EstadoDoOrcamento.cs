/*
 * The states of a budget: it starts as Rascunho and moves to Aprovado.
 */
namespace NordaFen.Domain.Orcamentos;

public enum EstadoDoOrcamento
{
    Rascunho = 1,
    Aprovado = 2
}
