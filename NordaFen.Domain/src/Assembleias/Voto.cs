using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Assembleias;

/// <summary>
/// Voto de uma fracção sobre um ponto, ponderado pela permilagem que tinha na altura
/// (CC art. 1430.º, n.º 1): a permilagem é propriedade da fracção, e a presença diz-se dela e não do titular.
/// </summary>
public sealed class Voto : Entidade
{
    private Voto() { }

    /// <summary>
    /// The vote takes its weight from the attendance record, not from the current unit. This keeps
    /// votes consistent with the quorum counted at the assembly.
    /// </summary>
    internal Voto(Guid deliberacaoId, Presenca presenca, SentidoDoVoto sentido)
    {
        DeliberacaoId = deliberacaoId;
        FracaoId = presenca.FracaoId;
        Designacao = presenca.Designacao;
        Permilagem = presenca.Permilagem;
        Sentido = sentido;
    }

    public Guid DeliberacaoId { get; private set; }
    public Guid FracaoId { get; private set; }
    public string Designacao { get; private set; } = null!;
    /// <summary>
    /// Stays fixed as the permilagem at the moment of attendance, even if the unit's share changes
    /// later.
    /// </summary>
    public Permilagem Permilagem { get; private set; }
    public SentidoDoVoto Sentido { get; private set; }
}
