using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Assembleias;

/// <summary>
/// Um ponto da ordem de trabalhos de uma assembleia, com a maioria necessária para ser deliberado
/// (CC art. 1432.º). É para cada ponto que se regista depois a votação final.
/// </summary>
public sealed class PontoDaOrdemDeTrabalhos : Entidade
{
    private PontoDaOrdemDeTrabalhos() { }

    /// <summary>
    /// Internal, so points are created only within the assembly. Numero is stored without any range
    /// check.
    /// </summary>
    internal PontoDaOrdemDeTrabalhos(Guid assembleiaId, int numero, string assunto, TipoDeMaioria maioriaExigida)
    {
        if (string.IsNullOrWhiteSpace(assunto))
        {
            throw new ArgumentException("O assunto do ponto é obrigatório.", nameof(assunto));
        }

        AssembleiaId = assembleiaId;
        Numero = numero;
        // The subject is trimmed, so it is never empty and never padded.
        Assunto = assunto.Trim();
        MaioriaExigida = maioriaExigida;
    }

    public Guid AssembleiaId { get; private set; }
    public int Numero { get; private set; }
    /// <summary>
    /// null! is needed only for the materialization constructor. The public path always sets a
    /// trimmed, non-blank value.
    /// </summary>
    public string Assunto { get; private set; } = null!;
    public TipoDeMaioria MaioriaExigida { get; private set; }
}
