// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Só tem o que o código do NordaFen chama.
namespace QuestPDF.Helpers;

/// <summary>O tamanho de uma página, em pontos.</summary>
public sealed record PageSize(float Width, float Height);

public static class PageSizes
{
    public static PageSize A4 { get; } = new(595.4f, 842f);
}
