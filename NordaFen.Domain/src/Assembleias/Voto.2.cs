using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Assembleias;

/// <summary>
/// O voto de uma fracção presente, com o <b>peso da sua permilagem</b>.
/// <para>O que pondera é o que mede as fracções de um prédio, não a cabeça de quem vota: a deliberação aprova-se
/// pelo peso dos votos a favor. As abstenções entram no total votado, mas não contam para a aprovação.</para>
/// </summary>
public sealed class Voto : Entidade
{
    private Voto() { }

    /// <summary>
    /// Copies fraction id, designation and weight from the presence, so the tally does not depend
    /// on the presence list or the unit changing later.
    /// </summary>
    internal Voto(Guid deliberacaoId, Presenca presenca, SentidoDoVoto sentido)
    {
        DeliberacaoId = deliberacaoId;
        FracaoId = presenca.FracaoId;
        Designacao = presenca.Designacao;
        // The weight comes from the presence, so it is the share recorded at attendance.
        Permilagem = presenca.Permilagem;
        Sentido = sentido;
    }

    public Guid DeliberacaoId { get; private set; }
    public Guid FracaoId { get; private set; }

    /// <summary>Gravado com o voto, para que a acta não dependa de a fracção continuar na lista.</summary>
    public string Designacao { get; private set; } = null!;

    public Permilagem Permilagem { get; private set; } = null!;
    public SentidoDoVoto Sentido { get; private set; }
}
