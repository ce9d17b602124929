// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Os métodos que põem elementos num IContainer e os descritores de coluna, linha
// e tabela.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public static class ElementExtensions
{
    private static T Por<T>(IContainer container, T filho) where T : Elemento => ((Caixa)container).Por(filho);

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Padding(this IContainer container, float value) => Por(container, new Margem(value, value, value, value));
    public static IContainer PaddingTop(this IContainer container, float value) => Por(container, new Margem(value, 0, 0, 0));
    public static IContainer PaddingBottom(this IContainer container, float value) => Por(container, new Margem(0, 0, value, 0));

    public static IContainer AlignLeft(this IContainer container) => Por(container, new Alinhamento(0));
    public static IContainer AlignCenter(this IContainer container) => Por(container, new Alinhamento(0.5));
    public static IContainer AlignRight(this IContainer container) => Por(container, new Alinhamento(1));

    public static IContainer Width(this IContainer container, float value) => Por(container, new Largura(value));

    public static IContainer Background(this IContainer container, string color) => Por(container, new Fundo(color));

    public static IContainer Border(this IContainer container, float value) => Por(container, new Borda(value, value, value, value));
    public static IContainer BorderBottom(this IContainer container, float value) => Por(container, new Borda(0, 0, value, 0));

    /// <summary>Muda a cor da borda posta mesmo antes; sem ela, não há borda a que dar cor.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        // With no border put just before, this stub leaves the container as it is, whereas
        // QuestPDF adds a border element that carries the colour. Neither draws a line, since that
        // border has no width. The stub also takes the colour string without checking it, where
        // QuestPDF validates it.
        if (container is Borda borda)
            borda.Cor = color;
        return container;
    }

    public static LineDescriptor LineHorizontal(this IContainer container, float size) =>
        new(Por(container, new LinhaHorizontal(size)));

    public static IContainer Height(this IContainer container, float value) => Por(container, new Altura(value));

    public static ImageDescriptor Image(this IContainer container, byte[] imageData) =>
        new(Por(container, new Imagem(imageData, container is Altura altura ? altura.Valor : double.PositiveInfinity)));

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
        handler(new ColumnDescriptor(Por(container, new Coluna())));

    public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
        handler(new RowDescriptor(Por(container, new Linha())));

    public static void Table(this IContainer container, Action<TableDescriptor> handler) =>
        handler(new TableDescriptor(Por(container, new Tabela())));

    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var texto = Por(container, new Texto());
        var trecho = new Trecho(_ => text ?? "");
        texto.Trechos.Add(trecho);
        return new TextBlockDescriptor(texto, trecho);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> content) =>
        content(new TextDescriptor(Por(container, new Texto())));
}

public sealed class LineDescriptor
{
    private readonly LinhaHorizontal linha;

    internal LineDescriptor(LinhaHorizontal linha) => this.linha = linha;

    public LineDescriptor LineColor(string color)
    {
        linha.Cor = color;
        return this;
    }
}

public sealed class ImageDescriptor
{
    private readonly Imagem imagem;

    internal ImageDescriptor(Imagem imagem) => this.imagem = imagem;

    /// <summary>A imagem cabe inteira no lugar, na largura e na altura, sem mudar a proporção.</summary>
    public ImageDescriptor FitArea()
    {
        imagem.NaArea = true;
        return this;
    }
}

public sealed class ColumnDescriptor
{
    private readonly Coluna coluna;

    internal ColumnDescriptor(Coluna coluna) => this.coluna = coluna;

    public void Spacing(float value) => coluna.Espacamento = value;

    public IContainer Item()
    {
        var item = new Caixa();
        coluna.Itens.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    private readonly Linha linha;

    internal RowDescriptor(Linha linha) => this.linha = linha;

    public IContainer RelativeItem(float size = 1)
    {
        var item = new Caixa();
        linha.Itens.Add((item, 0, size));
        return item;
    }

    public IContainer ConstantItem(float size)
    {
        var item = new Caixa();
        linha.Itens.Add((item, size, 0));
        return item;
    }
}

public sealed class TableDescriptor
{
    private readonly Tabela tabela;

    internal TableDescriptor(Tabela tabela) => this.tabela = tabela;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(tabela.Colunas));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(tabela.Cabecalho));

    public IContainer Cell()
    {
        var celula = new Caixa();
        tabela.Celulas.Add(celula);
        return celula;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly List<double> colunas;

    internal TableColumnsDefinitionDescriptor(List<double> colunas) => this.colunas = colunas;

    public void RelativeColumn(float size = 1) => colunas.Add(size);
}

public sealed class TableCellDescriptor
{
    private readonly List<Caixa> celulas;

    internal TableCellDescriptor(List<Caixa> celulas) => this.celulas = celulas;

    public IContainer Cell()
    {
        var celula = new Caixa();
        celulas.Add(celula);
        return celula;
    }
}
