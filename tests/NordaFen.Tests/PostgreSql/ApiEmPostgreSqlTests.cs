/*
 * Runs whole scenarios through the API client against PostgreSQL, each in a database of its own
 * that the migrations create. NaBaseNovaAsync makes the database, puts its connection string into
 * the settings, starts ApiDeEnsaio and hands it to the scenario. It drops the database afterwards
 * even when the scenario fails. ReciboAsync issues a receipt from the API's own proposal, and each
 * test acts through the administrator client returned by AdministradorAsync.
 */
using System.Text.RegularExpressions;
using NordaFen.Contracts.Abertura;
using NordaFen.Contracts.Assembleias;
using NordaFen.Contracts.Condominos;
using NordaFen.Contracts.Contas;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Despesas;
using NordaFen.Contracts.Documentos;
using NordaFen.Contracts.Fracoes;
using NordaFen.Contracts.Orcamentos;
using NordaFen.Contracts.Recibos;
using NordaFen.Contracts.Seguros;
using NordaFen.Shared.Servicos;
using NordaFen.Tests.Api;
using NordaFen.Tests.Correio;

namespace NordaFen.Tests.PostgreSql;

/// <summary>
/// A API como o servidor a corre em produção: PostgreSQL numa base nova, criada pelas migrações
/// (Arranque:AplicarMigracoes). Os três ensaios, juntos, escrevem e voltam a ler todas as tabelas.
/// </summary>
public class ApiEmPostgreSqlTests
{
    /// <summary>
    /// The start date is shared by the condomino registration and the document date.
    /// </summary>
    private static readonly DateOnly Arranque = new(2025, 1, 1);

    private static async Task NaBaseNovaAsync(Func<ApiDeEnsaio, Task> trabalho, Dictionary<string, string?>? definicoes = null)
    {
        var ligacao = BaseDeEnsaioPostgreSql.Nova();
        // Callers may pass no settings; the connection string always overwrites any value given
        // under the same key.
        definicoes ??= [];
        definicoes["ConnectionStrings:NordaFen"] = ligacao;
        try
        {
            // The API is disposed when the try block ends, before the finally block drops the
            // database it used.
            await using var ensaio = await ApiDeEnsaio.ArrancarAsync(definicoes);
            await trabalho(ensaio);
        }
        finally
        {
            await BaseDeEnsaioPostgreSql.ApagarAsync(ligacao);
        }
    }

    private static async Task<ReciboEmitido> ReciboAsync(ClienteDaApi api, Guid fracao, decimal valor, DateOnly data)
    {
        var proposta = await api.ProporReciboAsync(new PedidoDePropostaDeRecibo(fracao, valor));
        // The receipt is issued for the proposal's value and lines, not for the amount that was
        // asked.
        return await api.EmitirReciboAsync(new PedidoDeRecibo(fracao, proposta.Valor, data, "Transferencia",
            ContasDeEntrada.DepositosAOrdem, "TRF", [.. proposta.Linhas.Select(l => new LinhaPedida(l.EncargoId, l.Tipo, l.Ano, l.Mes, l.Valor))]));
    }

    [FactoEmPostgreSql]
    public async Task Condominio_quotas_recibo_enviado_e_convite_ao_portal()
    {
        const string email = "ana@flores.test";
        // The SMTP server is created outside NaBaseNovaAsync so that its port can go into the
        // settings passed to it.
        using var smtp = new ServidorSmtpLocal();
        await NaBaseNovaAsync(async ensaio =>
        {
            var (api, _) = await ensaio.AdministradorAsync();
            await api.AlterarCondominioAsync(ApiDeEnsaio.Condominio() with { Nome = "Edifício Novo" });
            await api.ConfigurarRecibosAsync(new PedidoDeConfiguracaoDosRecibos("geral@flores.test", "Gestora", "Pague por transferência.", "Obrigado."));
            await api.GuardarAssinaturaAsync(Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="), "image/png");
            var fracao = await api.AdicionarFracaoAsync(new PedidoDeFracao("A", "1.º", 1000m, "Habitacao", 100000m));
            var ana = await api.RegistarCondominoAsync(new PedidoDeRegistoDeCondomino(
                new PedidoDeCondomino("Ana", "910000000", email, "", ""), fracao.Id, Arranque));
            // The receipt is then proposed for everything this emission charged.
            var emissao = await api.EmitirQuotasAsync(new PedidoDeEmissaoDeQuotas(2025, 1, new DateOnly(2025, 1, 8)));

            var recibo = await ReciboAsync(api, fracao.Id, emissao.TotalEmitido, new DateOnly(2025, 1, 10));
            // The settings point Email at the local server with EnviarAosCondominos on, and the
            // sent state is read back both from the send itself and from the year's receipt list.
            Assert.Equal(EstadosDoEnvio.Enviado, (await api.EnviarReciboPorEmailAsync(recibo.Id)).Estado);
            Assert.Equal(EstadosDoEnvio.Enviado, Assert.Single(await api.RecibosDoAnoAsync(2025)).UltimoEnvio?.Estado);

            Assert.Equal("Convidado", (await api.ConvidarParaOPortalAsync(ana.Id)).Portal.Estado);
            // The invite token is taken from the last message sent to this address, up to the
            // first whitespace after "convite=".
            var convite = Regex.Match(smtp.MensagensPara(email)[^1].TextBody!, @"convite=(\S+)").Groups[1].Value;
            // A separate session plays the condomino, apart from the administrator's client.
            var (portal, sessao) = ensaio.NovaSessao();
            await portal.DefinirSenhaAsync(convite, "Senha-Do-Portal-1");
            await portal.EntrarAsync(email, "Senha-Do-Portal-1");
            await portal.EscolherCondominioAsync(Assert.Single(sessao.Condominios).Id);
            var meu = await portal.OMeuPortalAsync();
            // The portal shows this one fraction and this one receipt.
            Assert.Equal((fracao.Id, recibo.Id), (Assert.Single(meu.Fracoes).FracaoId, Assert.Single(meu.Recibos).Id));
            // Reads back the administrator name given in the receipt configuration.
            Assert.Equal("Gestora", (await api.ConfiguracaoDosRecibosAsync()).NomeDoAdministrador);
        }, new()
        {
            ["Email:Servidor"] = "localhost",
            ["Email:Porta"] = smtp.Porta.ToString(),
            ["Email:Utilizador"] = ServidorSmtpLocal.Utilizador,
            ["Email:Senha"] = ServidorSmtpLocal.Senha,
            ["Email:EnviarAosCondominos"] = "true",
        });
    }

    [FactoEmPostgreSql]
    public async Task Abertura_perdao_seguro_transferencias_e_documentos()
    {
        await NaBaseNovaAsync(async ensaio =>
        {
            var (api, _) = await ensaio.AdministradorAsync();
            var fracao = await api.AdicionarFracaoAsync(new PedidoDeFracao("A", null, 1000m, "Habitacao", 100000m));
            // A debt of 120 is added and then forgiven, so the proposal reports no debt at all.
            var divida = await api.AcrescentarOutraDividaAsync(new PedidoDeOutraDivida(fracao.Id, TiposDeOutraDivida.Outro, "Obras de 2023", 120m));
            await api.PerdoarDividaAsync(divida.Id, "Acordo em assembleia");
            Assert.Equal(0m, (await api.ProporReciboAsync(new PedidoDePropostaDeRecibo(fracao.Id, 1m))).DividaTotal);

            // The due date is one month ahead of today.
            var vencimento = DateOnly.FromDateTime(DateTime.Today).AddMonths(1);
            await api.EmitirSeguroAsync(new PedidoDeSeguro(vencimento.Year, 300m, vencimento));
            // Exactly one insurance record, spread over the single fraction.
            Assert.Equal(1, Assert.Single(await api.ListarSegurosAsync()).Fracoes);

            await api.TransferirEntreContasAsync(new PedidoDeTransferencia(new DateOnly(2025, 2, 1),
                ContasDoCondominio.DepositosAOrdem, ContasDoCondominio.Caixa, 100m, "Para a caixa"));
            var contas = await api.DefinirFundoDeReservaNaDoAsync(200m);
            // Moving 100 out of the deposit account leaves the cash account at 100, and the
            // reserve fund's opening amount reads 200, as just set.
            Assert.Equal((100m, 200m), (contas.Contas.Single(c => c.Conta == ContasDoCondominio.Caixa).Saldo, contas.FundoDeReserva.NaDoNoArranque));

            var tipo = await api.CriarTipoDeDocumentoAsync("Contratos");
            byte[] conteudo = [.. "%PDF-1.4 contrato"u8];
            var documento = await api.CarregarDocumentoAsync(new PedidoDeDocumento(tipo.Id, "Contrato do elevador", Arranque, true),
                "elevador.pdf", "application/pdf", conteudo);
            // Only the metadata changes, and the stored file must come back byte for byte.
            await api.AlterarDocumentoAsync(documento.Id, new PedidoDeDocumento(tipo.Id, "Contrato de 2025", Arranque, false));
            Assert.Equal(conteudo, await api.FicheiroDoDocumentoAsync(documento.Id));
            Assert.Equal("Contrato de 2025", Assert.Single(await api.ListarDocumentosAsync()).Titulo);
        });
    }

    [FactoEmPostgreSql]
    public async Task Orcamento_despesa_de_obra_e_assembleia_com_votos()
    {
        await NaBaseNovaAsync(async ensaio =>
        {
            var (api, _) = await ensaio.AdministradorAsync();
            await api.CriarOrcamentoAsync(2025);
            var rubrica = (await api.AcrescentarRubricaAsync(2025, new PedidoDeRubrica("Limpeza", 1200m))).Rubricas[0].Id;
            // The budget gets a line before it is approved, and that line's id is then used to
            // charge the expense.
            Assert.True((await api.AprovarOrcamentoAsync(2025, new PedidoDeAprovacao(new DateOnly(2025, 1, 20)))).Aprovado);
            var fornecedor = await api.RegistarFornecedorAsync(new PedidoDeFornecedor("Limpa Bem", "123456789", "geral@limpa.test", "210000000"));
            // The expense is marked as works with the minute number and date, then paid, so the
            // year's execution shows the 100.
            var despesa = await api.LancarDespesaAsync(new PedidoDeDespesa(new DateOnly(2025, 2, 1), fornecedor.Id, "Pintura", 100m, rubrica, "FT 1",
                Obra: true, NumeroDaActa: "3", DataDaActa: new DateOnly(2025, 1, 20)));
            await api.PagarDespesaAsync(despesa.Id, new DateOnly(2025, 2, 10), ContasDePagamento.DepositosAOrdem);
            var paga = Assert.Single(await api.ListarDespesasAsync(2025));
            Assert.Equal((true, true, "3"), (paga.Paga, paga.Obra, paga.NumeroDaActa));
            Assert.Equal(100m, (await api.ExecucaoDoAnoAsync(2025))!.TotalExecutado);

            var a = await api.AdicionarFracaoAsync(new PedidoDeFracao("A", null, 1000m, "Habitacao", null));
            var assembleia = await api.ConvocarAssembleiaAsync(new PedidoDeConvocatoria("Ordinaria", new DateOnly(2025, 3, 10),
                new TimeOnly(20, 0), "Sala do condomínio", new DateOnly(2025, 2, 20)));
            assembleia = await api.AcrescentarPontoAsync(assembleia.Id, new PedidoDePonto("Aprovar as contas", "Simples"));
            await api.RegistarPresencaAsync(assembleia.Id, new PedidoDePresenca(a.Id, false));
            // Attendance is recorded before the meeting is held; then comes a deliberation on the
            // first point, and then a vote by fraction A.
            await api.RealizarAssembleiaAsync(assembleia.Id, "Primeira");
            assembleia = await api.DeliberarAsync(assembleia.Id, new PedidoDeDeliberacao(assembleia.Pontos[0].Id, "Aprovadas as contas."));
            await api.VotarAsync(assembleia.Id, assembleia.Deliberacoes[0].Id, new PedidoDeVoto(a.Id, "AFavor"));
            // With a single vote in favour, the deliberation reads as approved.
            Assert.True((await api.AssembleiaAsync(assembleia.Id))!.Deliberacoes[0].Aprovada);
            // The minutes come back as bytes that start with the PDF signature.
            Assert.True((await api.ActaAsync(assembleia.Id)).AsSpan().StartsWith("%PDF"u8));
        });
    }
}
