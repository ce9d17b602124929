/*
 * Renders the notice, minutes and receipt PDFs from records built in memory and reads each one
 * back with PdfPig. The tests check that the expected text lands in the document and, where it
 * matters, on the right page.
 */
using NordaFen.Application.Assembleias;
using NordaFen.Contracts.Assembleias;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Recibos;
using NordaFen.Infrastructure.Assembleias;
using NordaFen.Infrastructure.ContasCorrentes;
using NordaFen.Infrastructure.Recibos;
using UglyToad.PdfPig;

namespace NordaFen.Tests.Pdf;

/// <summary>Os três PDFs do programa, lidos de volta: o texto tem de lá estar, página a página.</summary>
public class DesenhadoresPdfTests
{
    /// <summary>
    /// Returns the extracted text of each page, in page order.
    /// </summary>
    private static string[] Paginas(byte[] pdf)
    {
        using var documento = PdfDocument.Open(pdf);
        return documento.GetPages().Select(p => p.Text).ToArray();
    }

    [Fact]
    public void Lote_de_avisos_corre_por_varias_paginas_com_cabecalho_e_numeros()
    {
        // Forty lines force the first notice onto several pages; the second notice keeps three
        // lines, with no previous debt and no IBAN.
        var linhas = Enumerable.Range(1, 40).Select(i => new LinhaDoAviso($"Quota ordinária n.º {i}", 45.50m)).ToList();
        var aviso = new AvisoDeCobranca("Edifício Sol Nascente", "Rua das Flores, 12, Porto", "901234567",
            "PT50 0002 0123 1234 5678 9015 4", "A", 45.5m, "1.º trimestre de 2026", new DateOnly(2026, 1, 5),
            new DateOnly(2026, 1, 31), linhas, 1820m, 0m, 120.25m, 1940.25m);
        var curto = aviso with { Fracao = "B", Linhas = linhas.Take(3).ToList(), DividaAnterior = 0, Iban = null };

        var paginas = Paginas(new DesenhadorDeAvisosPdf().Desenhar(new LoteDeAvisos([aviso, curto])));

        Assert.True(paginas.Length >= 3, $"{paginas.Length} páginas");
        Assert.All(paginas, p => Assert.Contains("AVISO DE COBRANÇA", p));
        // The long notice is expected to end on the next-to-last page, with the table heading
        // repeated there, so the short notice takes the last page on its own.
        Assert.Contains("Quota ordinária n.º 40", paginas[^2]);
        Assert.Contains("Descrição", paginas[^2]);
        // Page numbers count the whole batch, not each notice separately.
        Assert.Contains($"Página {paginas.Length} de {paginas.Length}", paginas[^1]);
        Assert.Contains("Contacte a administração", paginas[^1]);
    }

    [Fact]
    public void Acta_diz_a_assembleia_os_pontos_e_as_deliberacoes()
    {
        var ponto = new PontoDaAssembleia(Guid.NewGuid(), 1, "Obras na fachada", "DoisTercos");
        // One point requires two thirds, one presence is flagged true and one deliberation is
        // flagged approved; each of these shows up in the text checked below.
        var assembleia = new AssembleiaDetalhada(Guid.NewGuid(), "Extraordinaria", new DateOnly(2026, 3, 14),
            new TimeOnly(21, 5), "sala do condomínio", new DateOnly(2026, 2, 20), "Realizada", "Segunda", 612.5m,
            false, true, [ponto], [new PresencaNaAssembleia(Guid.NewGuid(), "B", 362.5m, true)],
            [new DeliberacaoDaAssembleia(Guid.NewGuid(), ponto.Id, 1, "Aprovar o orçamento da empresa.", "DoisTercos",
                612.5m, 0m, 0m, true, [])]);

        var texto = string.Concat(Paginas(new DesenhadorDeActasPdf().Desenhar(
            new ActaDaAssembleia("Edifício Sol Nascente", "Rua das Flores, 12", null, assembleia))));

        Assert.Contains("ACTA DA ASSEMBLEIA EXTRAORDINÁRIA", texto);
        // The time comes out as hours, "h" and two-digit minutes.
        Assert.Contains("pelas 21h05", texto);
        Assert.Contains("1. Obras na fachada (dois terços do capital total)", texto);
        Assert.Contains("* representada por procuração.", texto);
        Assert.Contains("APROVADA", texto);
    }

    [Fact]
    public void Recibo_anulado_e_corrigido_leva_as_marcas_as_dividas_e_a_assinatura()
    {
        // A receipt flagged as cancelled with its reason, with pending debts listed and two dates
        // for the second copy.
        var recibo = new ReciboEmitido(Guid.NewGuid(), "2026/0042", new DateOnly(2026, 4, 2), Guid.NewGuid(), "C",
            "Maria Fernandes", "212345678", 500m, "Transferência", "Banco", "TRF 889911",
            [new LinhaDoReciboEmitido("Quota de Janeiro de 2026", 150m), new LinhaDoReciboEmitido("Quota de Fevereiro de 2026", 150m)],
            200m, true, "Emitido por engano", [new LinhaDoReciboEmitido("Quota de Março de 2026", 150m)],
            new DateOnly(2026, 4, 1), new DateOnly(2026, 4, 3), "2.º Dto.");
        // Uma imagem PNG de um ponto, no lugar da assinatura digitalizada.
        var assinatura = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        var pdf = new DesenhadorDeRecibosPdf().Desenhar(new ReciboParaImprimir("Edifício Sol Nascente",
            "Rua das Flores, 12", "901 234 567", recibo, null, "IBAN PT50 0002 0123 1234 5678 9015 4",
            "Receba o seu recibo por email.", "João Silva", assinatura));

        var texto = string.Concat(Paginas(pdf));
        Assert.Contains("N.º 2026/0042", texto);
        // The unit and its floor print together, as unit followed by the floor in parentheses.
        Assert.Contains("C (2.º Dto.)", texto);
        Assert.Contains("Maria Fernandes", texto);
        Assert.Contains("RECIBO ANULADO", texto);
        Assert.Contains("Emitido por engano", texto);
        // The dates print as day/month/year.
        Assert.Contains("2.ª via — emitido com a data 01/04/2026, corrigida em 03/04/2026", texto);
        Assert.Contains("Fica como crédito da fracção", texto);
        Assert.Contains("Quota de Março de 2026", texto);
        Assert.Contains("TRF 889911", texto);
        Assert.Contains("João Silva", texto);
        using var documento = PdfDocument.Open(pdf);
        // The signature bytes are drawn as exactly one image on the first page.
        Assert.Single(documento.GetPage(1).GetImages());
    }
}
