// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Os descritores de texto e os estilos que o código do NordaFen usa.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class TextDescriptor
{
    private readonly Texto texto;

    internal TextDescriptor(Texto texto) => this.texto = texto;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => texto.Estilo = handler(texto.Estilo);

    public void Justify() => texto.Justificado = true;

    public TextSpanDescriptor Span(string? text) => Juntar(_ => text ?? "");

    public TextSpanDescriptor CurrentPageNumber() => Juntar(c => c.Pagina.ToString());

    public TextSpanDescriptor TotalPages() => Juntar(c => c.TotalDePaginas.ToString());

    private TextSpanDescriptor Juntar(Func<Contexto, string> conteudo)
    {
        var trecho = new Trecho(conteudo);
        texto.Trechos.Add(trecho);
        return new TextSpanDescriptor(trecho);
    }
}

public class TextSpanDescriptor
{
    internal Trecho Trecho { get; }

    internal TextSpanDescriptor(Trecho trecho) => Trecho = trecho;
}

/// <summary>O texto de um só trecho que Text(string) põe: os estilos são os do trecho.</summary>
public sealed class TextBlockDescriptor : TextSpanDescriptor
{
    private readonly Texto texto;

    internal TextBlockDescriptor(Texto texto, Trecho trecho) : base(trecho) => this.texto = texto;

    public TextBlockDescriptor Justify()
    {
        texto.Justificado = true;
        return this;
    }
}

public static class TextStyleExtensions
{
    public static T FontSize<T>(this T descriptor, float value) where T : TextSpanDescriptor =>
        Mudar(descriptor, e => e with { Tamanho = value });

    public static T FontColor<T>(this T descriptor, string color) where T : TextSpanDescriptor =>
        Mudar(descriptor, e => e with { Cor = color });

    /// <summary>
    /// This stub only turns on the bold flag, so the span is drawn fully bold, whereas QuestPDF
    /// sets the semi-bold font weight.
    /// </summary>
    public static T SemiBold<T>(this T descriptor) where T : TextSpanDescriptor =>
        Mudar(descriptor, e => e with { Negrito = true });

    public static T Italic<T>(this T descriptor, bool value = true) where T : TextSpanDescriptor =>
        Mudar(descriptor, e => e with { Italico = value });

    public static TextStyle FontSize(this TextStyle style, float value) => style with { Tamanho = value };

    public static TextStyle FontColor(this TextStyle style, string color) => style with { Cor = color };

    private static T Mudar<T>(T descriptor, Func<TextStyle, TextStyle> mudanca) where T : TextSpanDescriptor
    {
        descriptor.Trecho.Estilo = mudanca(descriptor.Trecho.Estilo);
        return descriptor;
    }
}
