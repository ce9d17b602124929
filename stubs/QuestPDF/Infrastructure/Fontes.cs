// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. O PDFsharp não procura fontes do sistema: este resolvedor dá-lhe uma letra sem
// serifa que exista na máquina (em Debian, a do pacote fonts-dejavu-core).
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace QuestPDF.Infrastructure;

internal sealed class Fontes : IFontResolver
{
    private const string Familia = "Texto";

    /// <summary>Os pares normal e negrito que se procuram, por esta ordem; o itálico é simulado.</summary>
    private static readonly (string Normal, string Negrito)[] Candidatas =
    {
        ("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf"),
        ("/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-Bold.ttf"),
        (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf"),
         Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arialbd.ttf")),
        ("/System/Library/Fonts/Supplemental/Arial.ttf", "/System/Library/Fonts/Supplemental/Arial Bold.ttf"),
    };

    private static readonly Lock Trinco = new();
    private static readonly Dictionary<(float, bool, bool), XFont> Criadas = new();

    private readonly string normal;
    private readonly string? negrito;

    private Fontes()
    {
        var par = Candidatas.FirstOrDefault(p => Path.IsPathRooted(p.Normal) && File.Exists(p.Normal));
        normal = par.Normal ?? throw new InvalidOperationException(
            "Não há fonte para o PDF nesta máquina: instale fonts-dejavu-core (Debian) ou fonts-liberation.");
        negrito = File.Exists(par.Negrito) ? par.Negrito : null;
    }

    /// <summary>A fonte de um estilo já completo; o PDFsharp só aceita um resolvedor, dado uma vez.</summary>
    internal static XFont Fonte(float tamanho, bool negrito, bool italico)
    {
        lock (Trinco)
        {
            GlobalFontSettings.FontResolver ??= new Fontes();
            if (!Criadas.TryGetValue((tamanho, negrito, italico), out var fonte))
            {
                var estilo = (negrito, italico) switch
                {
                    (true, true) => XFontStyleEx.BoldItalic,
                    (true, false) => XFontStyleEx.Bold,
                    (false, true) => XFontStyleEx.Italic,
                    _ => XFontStyleEx.Regular,
                };
                fonte = new XFont(Familia, tamanho, estilo, new XPdfFontOptions(PdfFontEncoding.Unicode));
                Criadas[(tamanho, negrito, italico)] = fonte;
            }
            return fonte;
        }
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) =>
        bold && negrito is not null
            ? new FontResolverInfo("negrito", false, italic)
            : new FontResolverInfo("normal", bold, italic);

    public byte[]? GetFont(string faceName) =>
        File.ReadAllBytes(faceName == "negrito" ? negrito! : normal);
}
