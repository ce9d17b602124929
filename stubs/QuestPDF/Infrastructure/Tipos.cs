// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Só tem o que o código do NordaFen chama.
namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Community,
    Professional,
    Enterprise,
}

public enum Unit
{
    Point,
    Centimetre,
}

/// <summary>Um lugar onde se põe um elemento; os métodos estão em QuestPDF.Fluent.</summary>
public interface IContainer
{
}

/// <summary>O documento, a que se juntam conjuntos de páginas.</summary>
public interface IDocumentContainer
{
    IDocumentContainer Page(Action<QuestPDF.Fluent.PageDescriptor> handler);
}

/// <summary>
/// Um estilo de texto. O que não está dado vem do estilo de baixo: o da página, depois o do bloco.
/// </summary>
public sealed record TextStyle
{
    public static TextStyle Default { get; } = new();

    internal float? Tamanho { get; init; }
    internal bool? Negrito { get; init; }
    internal bool? Italico { get; init; }
    internal string? Cor { get; init; }

    /// <summary>Este estilo posto sobre outro: vale o que este dá, e o resto vem do outro.</summary>
    internal TextStyle Sobre(TextStyle baixo) => new()
    {
        Tamanho = Tamanho ?? baixo.Tamanho,
        Negrito = Negrito ?? baixo.Negrito,
        Italico = Italico ?? baixo.Italico,
        Cor = Cor ?? baixo.Cor,
    };
}
