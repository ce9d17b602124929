// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Um bloco de texto: trechos com estilo próprio, partidos em linhas pelos espaços.
using System.Text.RegularExpressions;
using PdfSharp.Drawing;

namespace QuestPDF.Infrastructure;

/// <summary>Um trecho do texto; o conteúdo pode depender da página (o número dela, o total).</summary>
internal sealed class Trecho(Func<Contexto, string> conteudo)
{
    public Func<Contexto, string> Conteudo { get; } = conteudo;
    public TextStyle Estilo { get; set; } = new();
}

internal sealed partial class Texto : Elemento
{
    /// <summary>
    /// Texto keeps the default Partes, so a whole text block stays together on one page in this
    /// stub. In QuestPDF, a long text goes on across pages line by line.
    /// </summary>
    public List<Trecho> Trechos { get; } = new();
    public TextStyle Estilo { get; set; } = new();
    public bool Justificado { get; set; }

    private sealed record Palavra(string Texto, XFont Fonte, string Cor, double Largura, bool Espaco);

    private sealed record LinhaDeTexto(List<Palavra> Palavras, double Altura, double Subida, bool Justificar);

    [GeneratedRegex(@"\n| +|[^ \n]+")]
    private static partial Regex Pedacos();

    private List<LinhaDeTexto> Dispor(Contexto c, double largura)
    {
        var linhas = new List<LinhaDeTexto>();
        var actual = new List<Palavra>();
        double x = 0;

        void Fechar(bool justificar)
        {
            while (actual.Count > 0 && actual[^1].Espaco)
                actual.RemoveAt(actual.Count - 1);
            var fontes = actual.Select(p => p.Fonte).DefaultIfEmpty(Fonte(c, Estilo)).ToList();
            linhas.Add(new LinhaDeTexto(actual, fontes.Max(f => f.GetHeight()), fontes.Max(Subida), justificar));
            actual = new List<Palavra>();
            x = 0;
        }

        foreach (var trecho in Trechos)
        {
            var estilo = trecho.Estilo.Sobre(Estilo);
            var fonte = Fonte(c, estilo);
            var cor = estilo.Sobre(c.Estilo).Cor ?? "#000000";
            foreach (Match pedaco in Pedacos().Matches(trecho.Conteudo(c).Replace("\r", "")))
            {
                if (pedaco.Value == "\n")
                {
                    Fechar(false);
                    continue;
                }
                var espaco = pedaco.Value[0] == ' ';
                if (espaco && actual.Count == 0 && linhas.Count > 0 && linhas[^1].Justificar)
                    continue;
                var medida = c.Graficos.MeasureString(pedaco.Value, fonte).Width;
                if (!espaco && actual.Any(p => !p.Espaco) && x + medida > largura)
                    Fechar(true);
                actual.Add(new Palavra(pedaco.Value, fonte, cor, medida, espaco));
                x += medida;
            }
        }
        if (actual.Count > 0 || linhas.Count == 0)
            Fechar(false);
        return linhas;
    }

    private XFont Fonte(Contexto c, TextStyle estilo)
    {
        var e = estilo.Sobre(c.Estilo);
        return Fontes.Fonte(e.Tamanho ?? 12, e.Negrito ?? false, e.Italico ?? false);
    }

    private static double Subida(XFont fonte) =>
        fonte.Size * fonte.FontFamily.GetCellAscent(fonte.Style) / fonte.FontFamily.GetEmHeight(fonte.Style);

    public override Tamanho Medir(Contexto c, double largura)
    {
        var linhas = Dispor(c, largura);
        var maior = linhas.Select(l => l.Palavras.Sum(p => p.Largura)).DefaultIfEmpty().Max();
        return new(Justificado && linhas.Count > 1 ? largura : Math.Min(largura, maior), linhas.Sum(l => l.Altura));
    }

    public override void Desenhar(Contexto c, XRect area)
    {
        var y = area.Y;
        foreach (var linha in Dispor(c, area.Width))
        {
            var espacos = linha.Palavras.Count(p => p.Espaco);
            var folga = Justificado && linha.Justificar && espacos > 0
                ? (area.Width - linha.Palavras.Sum(p => p.Largura)) / espacos
                : 0;
            var x = area.X;
            foreach (var palavra in linha.Palavras)
            {
                c.Graficos.DrawString(palavra.Texto, palavra.Fonte, new XSolidBrush(Contexto.Cor(palavra.Cor)),
                    x, y + linha.Subida);
                x += palavra.Largura + (palavra.Espaco ? folga : 0);
            }
            y += linha.Altura;
        }
    }
}
