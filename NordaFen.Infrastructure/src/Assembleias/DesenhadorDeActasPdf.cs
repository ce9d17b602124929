/*
 * Turns an already-decided assembly minutes record into PDF bytes with QuestPDF. Desenhar builds
 * the document through Documento, which fills one A4 page template: Cabecalho draws the header,
 * Corpo draws the body, and a footer numbers the pages. Corpo calls Deliberacao once for each
 * resolution and Seccao for each heading. The helpers Tipo, Convocacao, Maioria and Mes turn
 * stored codes and month numbers into Portuguese words.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using NordaFen.Application.Assembleias;
using NordaFen.Contracts.Assembleias;

namespace NordaFen.Infrastructure.Assembleias;

/// <summary>
/// Desenha a acta em PDF com QuestPDF; os dados chegam já decididos e o PDF só os apresenta.
/// </summary>
public sealed class DesenhadorDeActasPdf : IDesenhadorDeActas
{
    /// <summary>
    /// The static constructor runs once, before the type is first used, so the QuestPDF licence
    /// type is set before any GeneratePdf call.
    /// </summary>
    static DesenhadorDeActasPdf() =>
        QuestPDF.Settings.License = LicenseType.Professional;

    /// <summary>
    /// Renders the whole document in memory and returns the finished PDF file as one byte array.
    /// </summary>
    public byte[] Desenhar(ActaDaAssembleia acta) =>
        Documento(acta).GeneratePdf();

    /// <summary>
    /// Only describes the document and renders nothing. The single page template is repeated across
    /// as many pages as the content needs.
    /// </summary>
    internal static Document Documento(ActaDaAssembleia acta) =>
        Document.Create(container =>
        {
            container.Page(pagina =>
            {
                pagina.Size(PageSizes.A4);
                pagina.Margin(2, Unit.Centimetre);
                pagina.DefaultTextStyle(t => t.FontSize(10));

                pagina.Header().Element(c => Cabecalho(c, acta));
                pagina.Content().Element(c => Corpo(c, acta));
                // CurrentPageNumber and TotalPages are filled in while rendering, so every page
                // reads like "Página 2 de 3".
                pagina.Footer().AlignCenter().Text(t =>
                {
                    t.DefaultTextStyle(s => s.FontSize(8).FontColor(Colors.Grey.Darken1));
                    t.Span("Página ");
                    t.CurrentPageNumber();
                    t.Span(" de ");
                    t.TotalPages();
                });
            });
        });

    private static void Cabecalho(IContainer container, ActaDaAssembleia acta)
    {
        container.PaddingBottom(15).Column(coluna =>
        {
            coluna.Item().AlignCenter().Text(acta.Condominio).FontSize(15).SemiBold();
            coluna.Item().AlignCenter().Text(acta.Morada).FontSize(9).FontColor(Colors.Grey.Darken2);
            // The NIF line is skipped only when the value is null. An empty string still prints
            // "NIF ".
            if (acta.Nif is not null)
                coluna.Item().AlignCenter().Text($"NIF {acta.Nif}").FontSize(9).FontColor(Colors.Grey.Darken2);

            // Tipo returns "ordinária" for every value except "Extraordinaria", then the result is
            // upper-cased, e.g. "ACTA DA ASSEMBLEIA EXTRAORDINÁRIA".
            coluna.Item().PaddingTop(12).AlignCenter()
                .Text($"ACTA DA ASSEMBLEIA {Tipo(acta.Assembleia.Tipo).ToUpperInvariant()}")
                .FontSize(13).SemiBold();
            coluna.Item().PaddingTop(10).LineHorizontal(1).LineColor(Colors.Grey.Medium);
        });
    }

    private static void Corpo(IContainer container, ActaDaAssembleia acta)
    {
        container.Column(coluna =>
        {
            coluna.Spacing(14);
            var a = acta.Assembleia;

            coluna.Item().Text(t =>
            {
                t.Justify();
                // The month name comes from Mes, so it does not depend on the current culture. In
                // a regular interpolated string "\\h" becomes the format escape \h, so 21:30
                // prints as "21h30". "dd" pads the day to two digits, e.g. "05".
                t.Span($"Aos {a.Data:dd} dias do mês de {Mes(a.Data)} de {a.Data:yyyy}, pelas {a.Hora:HH\\hmm}, " +
                       $"reuniu em {a.Local} a assembleia ");
                t.Span(Tipo(a.Tipo));
                t.Span(" de condóminos, convocada em ");
                t.Span($"{a.DataDaConvocatoria:dd/MM/yyyy}");
                t.Span(", em ");
                t.Span(Convocacao(a.ConvocacaoUtilizada)).SemiBold();
                t.Span(" convocação, com a presença de condóminos representando ");
                // "0.####" prints up to four decimals and drops trailing zeros, e.g. 523.50 prints
                // as 523.5. The decimal separator follows the current culture.
                t.Span($"{a.PermilagemPresente:0.####} ‰").SemiBold();
                t.Span(" do capital do prédio.");
            });

            Seccao(coluna, "Ordem de trabalhos");
            coluna.Item().Column(pontos =>
            {
                // Points that need a simple majority get no suffix. Any other value gets its
                // majority in brackets, e.g. "3. Obras (dois terços do capital total)".
                foreach (var ponto in a.Pontos)
                    pontos.Item().Text($"{ponto.Numero}. {ponto.Assunto}" +
                        (ponto.MaioriaExigida == "Simples" ? "" : $" ({Maioria(ponto.MaioriaExigida)})"));
            });

            Seccao(coluna, $"Presenças ({a.Presencas.Count})");
            // All attendees go on one line, joined by " · ". Fractions present by proxy are marked
            // with an asterisk, which the footnote below explains only when at least one exists.
            coluna.Item().Text(string.Join(" · ", a.Presencas.Select(p =>
                $"{p.Fracao} ({p.Permilagem:0.####} ‰){(p.PorProcuracao ? " *" : "")}"))).FontSize(9);
            if (a.Presencas.Any(p => p.PorProcuracao))
                coluna.Item().Text("* representada por procuração.").FontSize(8).FontColor(Colors.Grey.Darken1);

            Seccao(coluna, "Deliberações");
            // With no resolutions, this message replaces the list and the loop below adds nothing.
            if (a.Deliberacoes.Count == 0)
                coluna.Item().Text("Não foram tomadas deliberações.").Italic();
            foreach (var deliberacao in a.Deliberacoes)
                coluna.Item().Element(c => Deliberacao(c, deliberacao));

            coluna.Item().PaddingTop(25).Text(
                "Nada mais havendo a tratar, foi encerrada a reunião e lavrada a presente acta, " +
                "que vai ser assinada pelos condóminos presentes.").FontSize(9).Justify();

            // Two signature blocks of equal width, with a fixed 40-point gap between them.
            coluna.Item().PaddingTop(30).Row(linha =>
            {
                linha.RelativeItem().Column(c =>
                {
                    c.Item().LineHorizontal(0.5f).LineColor(Colors.Grey.Medium);
                    c.Item().PaddingTop(3).Text("O presidente da mesa").FontSize(8)
                        .FontColor(Colors.Grey.Darken1);
                });
                linha.ConstantItem(40);
                linha.RelativeItem().Column(c =>
                {
                    c.Item().LineHorizontal(0.5f).LineColor(Colors.Grey.Medium);
                    c.Item().PaddingTop(3).Text("O secretário").FontSize(8)
                        .FontColor(Colors.Grey.Darken1);
                });
            });
        });
    }

    private static void Deliberacao(IContainer container, DeliberacaoDaAssembleia deliberacao)
    {
        // The green or red border and background follow only the Aprovada flag, not the vote
        // figures printed below.
        container.Border(0.5f).BorderColor(deliberacao.Aprovada ? Colors.Green.Medium : Colors.Red.Medium)
            .Background(deliberacao.Aprovada ? Colors.Green.Lighten5 : Colors.Red.Lighten5)
            .Padding(10)
            .Column(coluna =>
            {
                coluna.Item().Row(linha =>
                {
                    linha.RelativeItem().Text($"Ponto {deliberacao.NumeroDoPonto}").SemiBold();
                    // The status label sits in a fixed 90-point column on the right. The point
                    // number takes the remaining width.
                    linha.ConstantItem(90).AlignRight()
                        .Text(deliberacao.Aprovada ? "APROVADA" : "REJEITADA")
                        .SemiBold().FontColor(deliberacao.Aprovada ? Colors.Green.Darken2 :
                            Colors.Red.Darken2);
                });
                coluna.Item().PaddingTop(3).Text(deliberacao.Texto).Justify();
                // The three vote totals are shown as given. Nothing here checks that they agree
                // with the approval flag.
                coluna.Item().PaddingTop(6).Text(
                    $"A favor {deliberacao.AFavor:0.####} ‰ · " +
                    $"Contra {deliberacao.Contra:0.####} ‰ · " +
                    $"Abstenções {deliberacao.Abstencao:0.####} ‰ · " +
                    $"maioria exigida: {Maioria(deliberacao.MaioriaExigida)}")
                    .FontSize(8).FontColor(Colors.Grey.Darken2);
            });
    }

    private static void Seccao(ColumnDescriptor coluna, string titulo) =>
        coluna.Item().PaddingTop(4).Text(titulo).FontSize(11).SemiBold();

    /// <summary>
    /// Only the exact text "Extraordinaria" gives "extraordinária". Any other value, including a
    /// different letter case, gives "ordinária".
    /// </summary>
    internal static string Tipo(string tipo) =>
        tipo == "Extraordinaria" ? "extraordinária" : "ordinária";

    /// <summary>
    /// An unknown call value gives an em dash, so the sentence reads "em — convocação".
    /// </summary>
    internal static string Convocacao(string convocacao) => convocacao switch
    {
        "Primeira" => "primeira",
        "Segunda"  => "segunda",
        _          => "—",
    };

    /// <summary>
    /// Every unrecognised code falls back to simple majority. This agrees with Corpo, which leaves
    /// out the suffix only for "Simples".
    /// </summary>
    internal static string Maioria(string maioria) => maioria switch
    {
        "DoisTercos" => "dois terços do capital total",
        "Unanimidade" => "unanimidade",
        _            => "maioria simples",
    };

    /// <summary>
    /// The discard arm covers December, since DateOnly.Month is always between 1 and 12.
    /// </summary>
    private static string Mes(DateOnly data) => data.Month switch
    {
        1 => "Janeiro", 2 => "Fevereiro", 3 => "Março", 4 => "Abril", 5 => "Maio",
        6 => "Junho", 7 => "Julho", 8 => "Agosto", 9 => "Setembro", 10 => "Outubro",
        11 => "Novembro", _ => "Dezembro",
    };
}
