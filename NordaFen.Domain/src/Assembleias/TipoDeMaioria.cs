namespace NordaFen.Domain.Assembleias;

/// <summary>
/// A maioria que um ponto tem de reunir para ser <b>aprovado</b>.
///
/// <para>A maioria é uma <b>decisão de quem convoca</b>: cada ponto da ordem de trabalhos escolhe a sua.</para>
/// </summary>
public enum TipoDeMaioria
{
    /// <summary>Mais votos a favor do que contra, pesados em permilagem.</summary>
    Simples = 1,

    /// <summary>Dois terços do capital.</summary>
    DoisTercos = 2,

    /// <summary>A do total do capital: <b>os mil ‰ de todos os condóminos</b>, e não apenas os presentes.</summary>
    Unanimidade = 3
}
