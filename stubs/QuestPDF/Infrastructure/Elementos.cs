// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Os elementos medem-se numa largura dada e depois desenham-se no PDFsharp; colunas
// e tabelas partem-se em partes que podem ir para páginas diferentes, o resto vai inteiro.
using System.Globalization;
using PdfSharp.Drawing;

namespace QuestPDF.Infrastructure;

/// <summary>O que a medida e o desenho precisam de saber: onde se desenha, o estilo da página e o número dela.</summary>
internal sealed class Contexto(XGraphics graficos, TextStyle estilo, int pagina, int totalDePaginas)
{
    public XGraphics Graficos { get; } = graficos;
    public TextStyle Estilo { get; } = estilo;
    public int Pagina { get; } = pagina;
    public int TotalDePaginas { get; } = totalDePaginas;

    public static XColor Cor(string hex) =>
        XColor.FromArgb(int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber) | unchecked((int)0xFF000000));
}

internal readonly record struct Tamanho(double Largura, double Altura);

/// <summary>Um bocado do conteúdo que vai inteiro numa página; o cabeçalho repete-se quando muda de página.</summary>
internal sealed record Parte(Elemento Elemento, Elemento? Cabecalho = null);

internal abstract class Elemento
{
    public abstract Tamanho Medir(Contexto c, double largura);

    public abstract void Desenhar(Contexto c, XRect area);

    public virtual IEnumerable<Parte> Partes(Contexto c, double largura) => [new Parte(this)];
}

/// <summary>O lugar de um elemento; sem nenhum, não ocupa espaço.</summary>
internal class Caixa : Elemento, IContainer
{
    public Elemento? Filho { get; set; }

    public T Por<T>(T filho) where T : Elemento
    {
        Filho = filho;
        return filho;
    }

    public override Tamanho Medir(Contexto c, double largura) => Filho?.Medir(c, largura) ?? default;

    public override void Desenhar(Contexto c, XRect area) => Filho?.Desenhar(c, area);

    public override IEnumerable<Parte> Partes(Contexto c, double largura) => Filho?.Partes(c, largura) ?? [];
}

/// <summary>Espaço vazio entre os itens de uma coluna; no alto de uma página deixa-se.</summary>
internal sealed class Espaco(double altura) : Elemento
{
    public override Tamanho Medir(Contexto c, double largura) => new(0, altura);

    public override void Desenhar(Contexto c, XRect area) { }
}

internal sealed class Margem(double cima, double direita, double baixo, double esquerda) : Caixa
{
    public override Tamanho Medir(Contexto c, double largura)
    {
        var t = base.Medir(c, Math.Max(0, largura - esquerda - direita));
        return new(t.Largura + esquerda + direita, t.Altura + cima + baixo);
    }

    public override void Desenhar(Contexto c, XRect area) =>
        base.Desenhar(c, new XRect(area.X + esquerda, area.Y + cima,
            Math.Max(0, area.Width - esquerda - direita), Math.Max(0, area.Height - cima - baixo)));

    /// <summary>Partido o filho, a margem de cima vai com a primeira parte e a de baixo com a última.</summary>
    public override IEnumerable<Parte> Partes(Contexto c, double largura)
    {
        var partes = Filho is null ? [] : Filho.Partes(c, Math.Max(0, largura - esquerda - direita)).ToList();
        if (partes.Count <= 1)
            return [new Parte(this)];

        return partes.Select((p, i) => new Parte(
            new Margem(i == 0 ? cima : 0, direita, i == partes.Count - 1 ? baixo : 0, esquerda) { Filho = p.Elemento },
            p.Cabecalho is null ? null : new Margem(0, direita, 0, esquerda) { Filho = p.Cabecalho }));
    }
}

/// <summary>Põe o filho, na largura que ele pede, à esquerda (0), ao centro (0,5) ou à direita (1).</summary>
internal sealed class Alinhamento(double fraccao) : Caixa
{
    public override void Desenhar(Contexto c, XRect area)
    {
        var largura = Math.Min(area.Width, Medir(c, area.Width).Largura);
        base.Desenhar(c, new XRect(area.X + (area.Width - largura) * fraccao, area.Y, largura, area.Height));
    }

    public override IEnumerable<Parte> Partes(Contexto c, double largura) => [new Parte(this)];
}

internal sealed class Largura(double largura) : Caixa
{
    public override Tamanho Medir(Contexto c, double disponivel) =>
        new(Math.Min(largura, disponivel), base.Medir(c, Math.Min(largura, disponivel)).Altura);

    public override void Desenhar(Contexto c, XRect area) =>
        base.Desenhar(c, new XRect(area.X, area.Y, Math.Min(largura, area.Width), area.Height));

    public override IEnumerable<Parte> Partes(Contexto c, double disponivel) => [new Parte(this)];
}

internal sealed class Fundo(string cor) : Caixa
{
    public override void Desenhar(Contexto c, XRect area)
    {
        c.Graficos.DrawRectangle(new XSolidBrush(Contexto.Cor(cor)), area);
        base.Desenhar(c, area);
    }

    public override IEnumerable<Parte> Partes(Contexto c, double largura) => [new Parte(this)];
}

internal sealed class Borda(double cima, double direita, double baixo, double esquerda) : Caixa
{
    public string Cor { get; set; } = "#000000";

    public override void Desenhar(Contexto c, XRect area)
    {
        base.Desenhar(c, area);
        Traco(c, cima, area.Left, area.Top, area.Right, area.Top);
        Traco(c, direita, area.Right, area.Top, area.Right, area.Bottom);
        Traco(c, baixo, area.Left, area.Bottom, area.Right, area.Bottom);
        Traco(c, esquerda, area.Left, area.Top, area.Left, area.Bottom);
    }

    private void Traco(Contexto c, double espessura, double x1, double y1, double x2, double y2)
    {
        if (espessura > 0)
            c.Graficos.DrawLine(new XPen(Contexto.Cor(Cor), espessura), x1, y1, x2, y2);
    }

    public override IEnumerable<Parte> Partes(Contexto c, double largura) => [new Parte(this)];
}

internal sealed class LinhaHorizontal(double espessura) : Elemento
{
    public string Cor { get; set; } = "#000000";

    public override Tamanho Medir(Contexto c, double largura) => new(largura, espessura);

    public override void Desenhar(Contexto c, XRect area) =>
        c.Graficos.DrawLine(new XPen(Contexto.Cor(Cor), espessura),
            area.Left, area.Top + espessura / 2, area.Right, area.Top + espessura / 2);
}

/// <summary>Um lugar de altura fixa; o filho mede-se na largura toda.</summary>
internal sealed class Altura(double altura) : Caixa
{
    public double Valor { get; } = altura;

    public override Tamanho Medir(Contexto c, double largura) => new(base.Medir(c, largura).Largura, Valor);

    public override void Desenhar(Contexto c, XRect area) =>
        base.Desenhar(c, new XRect(area.X, area.Y, area.Width, Valor));

    public override IEnumerable<Parte> Partes(Contexto c, double largura) => [new Parte(this)];
}

/// <summary>
/// Uma imagem (PNG ou JPEG) na largura toda que tem, com a altura na proporção; com FitArea, cabe
/// também na altura do lugar onde está.
/// </summary>
internal sealed class Imagem(byte[] dados, double alturaDoLugar) : Elemento
{
    private readonly XImage imagem = XImage.FromStream(new MemoryStream(dados));

    public bool NaArea { get; set; }

    public override Tamanho Medir(Contexto c, double largura)
    {
        var escala = largura / Math.Max(1, imagem.PixelWidth);
        if (NaArea)
            escala = Math.Min(escala, alturaDoLugar / Math.Max(1, imagem.PixelHeight));
        return new(imagem.PixelWidth * escala, imagem.PixelHeight * escala);
    }

    public override void Desenhar(Contexto c, XRect area)
    {
        var tamanho = Medir(c, area.Width);
        c.Graficos.DrawImage(imagem, area.X, area.Y, tamanho.Largura, tamanho.Altura);
    }
}

/// <summary>Itens uns por baixo dos outros, com o espaçamento entre eles; parte-se entre itens.</summary>
internal sealed class Coluna : Elemento
{
    public List<Caixa> Itens { get; } = new();
    public double Espacamento { get; set; }

    public override Tamanho Medir(Contexto c, double largura)
    {
        var tamanhos = Itens.Select(i => i.Medir(c, largura)).ToList();
        return new(tamanhos.Select(t => t.Largura).DefaultIfEmpty().Max(),
            tamanhos.Sum(t => t.Altura) + Espacamento * Math.Max(0, Itens.Count - 1));
    }

    public override void Desenhar(Contexto c, XRect area)
    {
        var y = area.Y;
        foreach (var item in Itens)
        {
            var altura = item.Medir(c, area.Width).Altura;
            item.Desenhar(c, new XRect(area.X, y, area.Width, altura));
            y += altura + Espacamento;
        }
    }

    public override IEnumerable<Parte> Partes(Contexto c, double largura) =>
        Itens.SelectMany((item, i) =>
            (i > 0 && Espacamento > 0 ? [new Parte(new Espaco(Espacamento))] : Enumerable.Empty<Parte>())
                .Concat(item.Partes(c, largura)));
}

/// <summary>
/// Itens lado a lado: os de largura constante primeiro, o resto repartido pelos relativos na
/// proporção de cada um. A altura é a do item mais alto.
/// </summary>
internal sealed class Linha : Elemento
{
    public List<(Caixa Caixa, double Constante, double Relativo)> Itens { get; } = new();

    private double[] Larguras(double largura)
    {
        var livre = Math.Max(0, largura - Itens.Sum(i => i.Constante));
        var relativos = Itens.Sum(i => i.Relativo);
        return Itens.Select(i => i.Constante + (relativos > 0 ? livre * i.Relativo / relativos : 0)).ToArray();
    }

    public override Tamanho Medir(Contexto c, double largura)
    {
        var larguras = Larguras(largura);
        return new(Itens.Any(i => i.Relativo > 0) ? largura : larguras.Sum(),
            Itens.Select((i, n) => i.Caixa.Medir(c, larguras[n]).Altura).DefaultIfEmpty().Max());
    }

    public override void Desenhar(Contexto c, XRect area)
    {
        var larguras = Larguras(area.Width);
        var x = area.X;
        for (var n = 0; n < Itens.Count; n++)
        {
            Itens[n].Caixa.Desenhar(c, new XRect(x, area.Y, larguras[n], area.Height));
            x += larguras[n];
        }
    }
}

/// <summary>
/// Uma tabela de colunas relativas; as células enchem-na linha a linha. Parte-se entre linhas e o
/// cabeçalho repete-se no alto de cada página.
/// </summary>
internal sealed class Tabela : Elemento
{
    public List<double> Colunas { get; } = new();
    public List<Caixa> Cabecalho { get; } = new();
    public List<Caixa> Celulas { get; } = new();

    private IEnumerable<Linha> Linhas()
    {
        var n = Math.Max(1, Colunas.Count);
        Linha Juntar(IEnumerable<Caixa> celulas)
        {
            var linha = new Linha();
            linha.Itens.AddRange(celulas.Select((c, i) => (c, 0d, i < Colunas.Count ? Colunas[i] : 1d)));
            return linha;
        }
        if (Cabecalho.Count > 0)
            yield return Juntar(Cabecalho);
        foreach (var celulas in Celulas.Chunk(n))
            yield return Juntar(celulas);
    }

    public override Tamanho Medir(Contexto c, double largura) =>
        new(largura, Linhas().Sum(l => l.Medir(c, largura).Altura));

    public override void Desenhar(Contexto c, XRect area)
    {
        var y = area.Y;
        foreach (var linha in Linhas())
        {
            var altura = linha.Medir(c, area.Width).Altura;
            linha.Desenhar(c, new XRect(area.X, y, area.Width, altura));
            y += altura;
        }
    }

    public override IEnumerable<Parte> Partes(Contexto c, double largura)
    {
        var linhas = Linhas().ToList();
        var cabecalho = Cabecalho.Count > 0 ? linhas[0] : null;
        return linhas.Select((l, i) => new Parte(l, i == 0 ? null : cabecalho));
    }
}
