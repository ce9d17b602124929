using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

namespace NordaFen.Domain.Assembleias;

/// <summary>
/// Presença de uma fracção numa assembleia, com a sua permilagem no momento. O peso do voto
/// pertence à fracção — e é ela que conta para o quórum (CC art. 1432.º) e para a maioria dos votos.
/// </summary>
public sealed class Presenca : Entidade
{
    private Presenca() { }

    /// <summary>
    /// Copies Designacao and Permilagem from the unit at this moment, so a later change to the unit
    /// leaves existing attendance unchanged.
    /// </summary>
    internal Presenca(Guid assembleiaId, Fracao fracao, bool porProcuracao)
    {
        AssembleiaId = assembleiaId;
        FracaoId = fracao.Id;
        Designacao = fracao.Designacao;
        Permilagem = fracao.Permilagem;
        PorProcuracao = porProcuracao;
    }

    public Guid AssembleiaId { get; private set; }
    public Guid FracaoId { get; private set; }
    public string Designacao { get; private set; } = null!;
    public Permilagem Permilagem { get; private set; }
    /// <summary>
    /// A proxy vote counts the same. The flag only records how the unit was represented.
    /// </summary>
    public bool PorProcuracao { get; private set; }
}
