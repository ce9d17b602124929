/*
 * The kind of assembly, fixed when Assembleia.Convocar creates it.
 */
namespace NordaFen.Domain.Assembleias;

public enum TipoDeAssembleia
{
    Ordinaria = 1,
    Extraordinaria = 2
}
