// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Dispõe cada conjunto de páginas (cabeçalho, conteúdo que corre de página em
// página, rodapé) e desenha o PDF com o PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document : IDocumentContainer
{
    private readonly List<PageDescriptor> conjuntos = new();

    private Document() { }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var documento = new Document();
        handler(documento);
        return documento;
    }

    IDocumentContainer IDocumentContainer.Page(Action<PageDescriptor> handler)
    {
        var pagina = new PageDescriptor();
        handler(pagina);
        conjuntos.Add(pagina);
        return this;
    }

    public byte[] GeneratePdf()
    {
        if (Settings.License is null)
            throw new InvalidOperationException("Escolha a licença em QuestPDF.Settings.License antes de gerar um documento.");

        // Primeiro dispõem-se todas as páginas, para o total ser conhecido quando se desenham.
        var paginas = new List<(PageDescriptor Conjunto, List<(Elemento Elemento, double Y)> Conteudo)>();
        using (var medida = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards))
        {
            foreach (var conjunto in conjuntos)
                paginas.AddRange(conjunto.Paginar(new Contexto(medida, conjunto.Estilo, 0, 0)).Select(p => (conjunto, p)));
        }

        using var pdf = new PdfDocument();
        for (var i = 0; i < paginas.Count; i++)
        {
            var (conjunto, conteudo) = paginas[i];
            var pagina = pdf.AddPage();
            pagina.Width = XUnit.FromPoint(conjunto.Tamanho.Width);
            pagina.Height = XUnit.FromPoint(conjunto.Tamanho.Height);
            using var graficos = XGraphics.FromPdfPage(pagina);
            conjunto.Desenhar(new Contexto(graficos, conjunto.Estilo, i + 1, paginas.Count), conteudo);
        }

        using var saida = new MemoryStream();
        pdf.Save(saida);
        return saida.ToArray();
    }
}

public sealed class PageDescriptor
{
    private readonly Caixa cabecalho = new(), conteudo = new(), rodape = new();
    private double margem;

    internal PageSize Tamanho { get; private set; } = PageSizes.A4;
    internal TextStyle Estilo { get; private set; } = new();

    public void Size(PageSize pageSize) => Tamanho = pageSize;

    public void Margin(float value, Unit unit = Unit.Point) =>
        margem = unit == Unit.Centimetre ? value * 72 / 2.54 : value;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Estilo = handler(Estilo);

    public IContainer Header() => cabecalho;

    public IContainer Content() => conteudo;

    public IContainer Footer() => rodape;

    private double Largura => Tamanho.Width - 2 * margem;

    /// <summary>
    /// Reparte o conteúdo pelas páginas: cada parte vai onde cabe, e a que não cabe começa outra
    /// página (levando à frente o cabeçalho da tabela a que pertence). Uma parte maior que a página
    /// fica sozinha nela.
    /// </summary>
    internal List<List<(Elemento Elemento, double Y)>> Paginar(Contexto c)
    {
        var topo = margem + cabecalho.Medir(c, Largura).Altura;
        var fundo = Tamanho.Height - margem - rodape.Medir(c, Largura).Altura;
        var paginas = new List<List<(Elemento, double)>> { new() };
        var y = topo;

        foreach (var parte in conteudo.Partes(c, Largura))
        {
            var vazia = paginas[^1].Count == 0;
            if (parte.Elemento is Espaco && vazia)
                continue;
            var altura = parte.Elemento.Medir(c, Largura).Altura;
            if (y + altura > fundo && !vazia)
            {
                paginas.Add(new());
                y = topo;
                if (parte.Elemento is Espaco)
                    continue;
                if (parte.Cabecalho is { } repetido)
                {
                    paginas[^1].Add((repetido, y));
                    y += repetido.Medir(c, Largura).Altura;
                }
            }
            paginas[^1].Add((parte.Elemento, y));
            y += altura;
        }
        return paginas;
    }

    internal void Desenhar(Contexto c, List<(Elemento Elemento, double Y)> pagina)
    {
        cabecalho.Desenhar(c, new XRect(margem, margem, Largura, cabecalho.Medir(c, Largura).Altura));
        foreach (var (elemento, y) in pagina)
            elemento.Desenhar(c, new XRect(margem, y, Largura, elemento.Medir(c, Largura).Altura));
        var alturaDoRodape = rodape.Medir(c, Largura).Altura;
        rodape.Desenhar(c, new XRect(margem, Tamanho.Height - margem - alturaDoRodape, Largura, alturaDoRodape));
    }
}
