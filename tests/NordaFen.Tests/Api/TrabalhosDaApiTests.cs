/*
 * Exercises each page operation end to end through ClienteDaApi. Every test starts its own API
 * with ApiDeEnsaio.ArrancarAsync and disposes it through await using, so no test sees another's
 * data. Most tests begin from AdministradorAsync. They then build the fractions, owners, quota
 * issues, budgets or assemblies they need with the helpers below. Each returned summary is checked
 * against a later read of the same data. Dates are fixed in 2025, except the insurance due date,
 * which is derived from today.
 */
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

namespace NordaFen.Tests.Api;

/// <summary>Um ensaio por trabalho das páginas, pelo ClienteDaApi contra a API a correr.</summary>
public class TrabalhosDaApiTests
{
    /// <summary>
    /// Shared start date. It is the owner's title start, the document date and the lower bound of
    /// the cash account statement range.
    /// </summary>
    private static readonly DateOnly Arranque = new(2025, 1, 1);

    /// <summary>
    /// Adds a fraction on floor 1.º, of type Habitacao, with value 100000. Designation and
    /// permilage vary so a test can build several fractions with the split it needs, e.g. 600 + 400
    /// = 1000 in the assembly test.
    /// </summary>
    private static Task<FracaoResumo> FracaoAsync(ClienteDaApi api, string designacao = "A", decimal permilagem = 500m) =>
        api.AdicionarFracaoAsync(new PedidoDeFracao(designacao, "1.º", permilagem, "Habitacao", 100000m));

    /// <summary>
    /// Checks only the four-byte %PDF signature at the start, not that the rest parses. Every PDF
    /// the API returns here is judged this way.
    /// </summary>
    private static bool EPdf(byte[] bytes) => bytes.AsSpan().StartsWith("%PDF"u8);

    [Fact]
    public async Task Primeira_conta_entra_logo_e_so_se_cria_uma_vez()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, sessao) = ensaio.NovaSessao();

        // On a fresh instance the first-account route is open. Creating the account signs in the
        // calling session and closes the route, so a second attempt fails with an ErroDaApi saying
        // an account already exists.
        Assert.True(await api.PrimeiraContaDisponivelAsync());
        await api.CriarPrimeiraContaAsync("Gestora", ApiDeEnsaio.Email, ApiDeEnsaio.Senha);
        Assert.True(sessao.Autenticado);
        Assert.False(await api.PrimeiraContaDisponivelAsync());
        var erro = await Assert.ThrowsAsync<ErroDaApi>(() => api.CriarPrimeiraContaAsync("Outra", "outra@nordafen.test", ApiDeEnsaio.Senha));
        Assert.Contains("já tem conta", erro.Message);

        // Signing out and then signing in from a separate session shows the account persists. It
        // has no condominium yet, so the new session's list is empty.
        await api.SairAsync();
        var (outra, outraSessao) = ensaio.NovaSessao();
        await outra.EntrarAsync(ApiDeEnsaio.Email, ApiDeEnsaio.Senha);
        Assert.True(outraSessao.Autenticado);
        Assert.Empty(outraSessao.Condominios);
    }

    [Fact]
    public async Task Condominio_criado_escolhido_e_alterado_com_os_dados_dos_recibos()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        // AdministradorAsync gives a client whose session has the Administrador role and exactly
        // one condominium.
        var (api, sessao) = await ensaio.AdministradorAsync();
        Assert.Equal("Administrador", sessao.Papel);
        Assert.Single(sessao.Condominios);

        // The with expression keeps ApiDeEnsaio.Condominio()'s request and changes only the name.
        // The two reads check that the stored current condominium matches both the new name and
        // the returned record.
        var alterado = await api.AlterarCondominioAsync(ApiDeEnsaio.Condominio() with { Nome = "Edifício Novo" });
        Assert.Equal("Edifício Novo", (await api.CondominioAtualAsync()).Nome);
        Assert.Equal(alterado.Nome, (await api.CondominioAtualAsync()).Nome);

        await api.ConfigurarRecibosAsync(new PedidoDeConfiguracaoDosRecibos("geral@flores.test", "Gestora", "Pague por transferência.", "Obrigado."));
        // A short byte array sent as image/png. The test checks it comes back byte for byte, and
        // that removal clears TemAssinatura.
        byte[] assinatura = [0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3];
        Assert.True((await api.GuardarAssinaturaAsync(assinatura, "image/png")).TemAssinatura);
        Assert.Equal(assinatura, await api.AssinaturaAsync());
        Assert.False((await api.RemoverAssinaturaAsync()).TemAssinatura);
        // Removing the signature leaves the receipt settings saved before it intact, so the
        // administrator name still reads back.
        Assert.Equal("Gestora", (await api.ConfiguracaoDosRecibosAsync()).NomeDoAdministrador);
    }

    [Fact]
    public async Task Fracoes_e_condominos_com_a_titularidade_ao_longo_do_tempo()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();
        var fracao = await FracaoAsync(api);
        await api.AlterarFracaoAsync(fracao.Id, new PedidoDeFracao("A", "2.º", 600m, "Habitacao", 100000m));
        // Fraction B is added and removed at once. Exactly one fraction remains, carrying A's
        // edited permilage of 600.
        var sobra = await FracaoAsync(api, "B", 100m);
        await api.RemoverFracaoAsync(sobra.Id);
        Assert.Equal(600m, Assert.Single((await api.ListarFracoesAsync()).Fracoes).Permilagem);

        // Ana holds fraction A from Arranque. Rui is registered with no fraction and no date, so
        // he starts without any title.
        var ana = await api.RegistarCondominoAsync(new PedidoDeRegistoDeCondomino(
            new PedidoDeCondomino("Ana", "910000000", "ana@flores.test", "123456789", ""), fracao.Id, Arranque));
        var rui = await api.RegistarCondominoAsync(new PedidoDeRegistoDeCondomino(
            new PedidoDeCondomino("Rui", "920000000", "rui@flores.test", "", ""), null, null));
        await api.AlterarCondominoAsync(rui.Id, new PedidoDeCondomino("Rui Sousa", "920000000", "rui@flores.test", "", ""));

        // A change of title on 1 June yields two entries, Ana's and Rui's. Correcting Rui's entry
        // moves it to 1 July, and undoing the change leaves Ana as the sole holder.
        var titulares = await api.MudarDeTitularAsync(fracao.Id, new PedidoDeTitular(rui.Id, new DateOnly(2025, 6, 1)));
        Assert.Equal(2, titulares.Count);
        var doRui = titulares.Single(t => t.CondominoId == rui.Id);
        titulares = await api.CorrigirEntradaDeTitularAsync(fracao.Id, doRui.Id, new DateOnly(2025, 7, 1));
        Assert.Equal(new DateOnly(2025, 7, 1), titulares.Single(t => t.CondominoId == rui.Id).Desde);
        titulares = await api.DesfazerMudancaDeTitularAsync(fracao.Id);
        Assert.Equal(ana.Id, Assert.Single(await api.TitularidadesAsync(fracao.Id)).CondominoId);

        // With no title left, Rui can be removed, and Ana is the only owner listed.
        await api.RemoverCondominoAsync(rui.Id);
        Assert.Equal("Ana", Assert.Single(await api.ListarCondominosAsync()).Nome);
    }

    [Fact]
    public async Task Abertura_com_dividas_anteriores_e_meses_ja_pagos()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();
        var fracao = await FracaoAsync(api);

        // Opening debts for October to December 2024 with amounts 40 and 4 come back as a list.
        // Only its count and first id are used.
        var meses = await api.AcrescentarMesesEmDividaAsync(new PedidoDeMesesEmDivida(fracao.Id, 2024, 10, 2024, 12, 40m, 4m));
        var outra = await api.AcrescentarOutraDividaAsync(new PedidoDeOutraDivida(fracao.Id, TiposDeOutraDivida.Outro, "Obras de 2023", 120m));
        // Correcting the value replaces 120 with 90 on the same debt id.
        Assert.Equal(90m, (await api.CorrigirValorDeDividaAsync(outra.Id, 90m)).Valor);
        await api.RemoverDividaDeAberturaAsync(meses[0].Id);
        // January and February 2025 come back as one paid-months record with one id, so a single
        // removal clears both months.
        var pagos = await api.AcrescentarMesesPagosAsync(new PedidoDeMesesPagos(fracao.Id, 2025, 1, 2025, 2));

        var abertura = await api.AberturaAsync();
        // Removing one month debt and adding the other debt cancel out. The opening's debt count
        // therefore equals meses.Count, e.g. 3 − 1 + 1 = 3.
        Assert.Equal(meses.Count, abertura.Dividas.Count);
        Assert.Single(abertura.MesesPagos);
        await api.RemoverMesesPagosAsync(pagos.Id);
        Assert.Empty((await api.AberturaAsync()).MesesPagos);
    }

    [Fact]
    public async Task Emissao_de_quotas_avisos_pagamento_e_extrato()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();
        // Permilage 1000 gives this single fraction the whole building, so everything issued is
        // owed by it.
        var fracao = await FracaoAsync(api, permilagem: 1000m);

        var emissao = await api.EmitirQuotasAsync(new PedidoDeEmissaoDeQuotas(2025, 1, new DateOnly(2025, 1, 8)));
        Assert.Equal(emissao.EmissaoId, Assert.Single(await api.ListarEmissoesAsync()).EmissaoId);
        // Both the notice for one fraction and the notices for the whole issue must come back as
        // PDFs.
        Assert.True(EPdf(await api.AvisoDaFracaoAsync(emissao.EmissaoId, fracao.Id)));
        Assert.True(EPdf(await api.AvisosDaEmissaoAsync(emissao.EmissaoId)));
        Assert.Equal(emissao.TotalEmitido, (await api.ResumoDeContasAsync()).TotalEmDivida);

        // Paying exactly TotalEmitido brings the statement balance to 0 and credits the same
        // amount.
        await api.RegistarPagamentoAsync(new PedidoDePagamento(fracao.Id, emissao.TotalEmitido, new DateOnly(2025, 1, 5), "Transferencia", null));
        var extrato = await api.ExtratoAsync(fracao.Id);
        Assert.Equal(0m, extrato.Saldo);
        Assert.Equal(emissao.TotalEmitido, extrato.TotalCreditado);
    }

    [Fact]
    public async Task Recibos_propostos_emitidos_em_pdf_corrigidos_anulados_e_dividas_perdoadas()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();
        var fracao = await FracaoAsync(api, permilagem: 1000m);
        await api.RegistarCondominoAsync(new PedidoDeRegistoDeCondomino(
            new PedidoDeCondomino("Ana", "910000000", "ana@flores.test", "123456789", ""), fracao.Id, Arranque));
        // Two monthly issues give two months of debt. The receipt is proposed for exactly
        // January's total.
        var janeiro = await api.EmitirQuotasAsync(new PedidoDeEmissaoDeQuotas(2025, 1, new DateOnly(2025, 1, 8)));
        var fevereiro = await api.EmitirQuotasAsync(new PedidoDeEmissaoDeQuotas(2025, 2, new DateOnly(2025, 2, 8)));

        var proposta = await api.ProporReciboAsync(new PedidoDePropostaDeRecibo(fracao.Id, janeiro.TotalEmitido));
        // The proposal's lines are copied one for one into the receipt request, as the page issues
        // receipts.
        var recibo = await api.EmitirReciboAsync(new PedidoDeRecibo(fracao.Id, proposta.Valor, new DateOnly(2025, 1, 10),
            "Transferencia", ContasDeEntrada.DepositosAOrdem, "TRF-1",
            [.. proposta.Linhas.Select(l => new LinhaPedida(l.EncargoId, l.Tipo, l.Ano, l.Mes, l.Valor))]));
        Assert.Equal(recibo.Id, Assert.Single(await api.RecibosDoAnoAsync(2025)).Id);
        Assert.True(EPdf(await api.ReciboEmPdfAsync(recibo.Id)));
        Assert.Equal(new DateOnly(2025, 1, 12), (await api.CorrigirDataDoReciboAsync(recibo.Id, new DateOnly(2025, 1, 12))).Data);
        Assert.True((await api.AnularReciboAsync(recibo.Id, "Engano no valor")).Anulado);

        // Reads DividaTotal from a proposal for a token value of 1. This measures the fraction's
        // whole debt without issuing anything.
        async Task<decimal> DividaAsync() => (await api.ProporReciboAsync(new PedidoDePropostaDeRecibo(fracao.Id, 1m))).DividaTotal;
        var emDivida = await DividaAsync();
        // The first line of a proposal sized to February's total supplies a charge id. The
        // null-forgiving Value expects that line to be tied to a charge.
        var encargo = (await api.ProporReciboAsync(new PedidoDePropostaDeRecibo(fracao.Id, fevereiro.TotalEmitido))).Linhas[0].EncargoId!.Value;
        // Forgiving that charge lowers the total debt. Undoing the forgiveness restores exactly
        // the earlier figure.
        await api.PerdoarDividaAsync(encargo, "Acordo em assembleia");
        Assert.True(await DividaAsync() < emDivida);
        await api.DesfazerPerdaoAsync(encargo);
        Assert.Equal(emDivida, await DividaAsync());
    }

    [Fact]
    public async Task Contas_transferencias_e_fundo_de_reserva_na_do()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();

        // Moving 100 from demand deposits to cash gives cash a balance of 100. The cash statement
        // over 2025 then holds that one movement, carrying the transfer id.
        var resumo = await api.TransferirEntreContasAsync(new PedidoDeTransferencia(new DateOnly(2025, 2, 1),
            ContasDoCondominio.DepositosAOrdem, ContasDoCondominio.Caixa, 100m, "Para a caixa"));
        Assert.Equal(100m, resumo.Contas.Single(c => c.Conta == ContasDoCondominio.Caixa).Saldo);
        var extrato = await api.ExtratoDaContaAsync(ContasDoCondominio.Caixa, Arranque, new DateOnly(2025, 12, 31));
        var transferencia = Assert.Single(extrato.Movimentos).TransferenciaId!.Value;

        // Annulling the transfer brings cash back to 0.
        resumo = await api.AnularTransferenciaAsync(transferencia);
        Assert.Equal(0m, resumo.Contas.Single(c => c.Conta == ContasDoCondominio.Caixa).Saldo);
        // The returned summary echoes NaDoNoArranque as 200. A separate summary read must list the
        // same number of accounts.
        resumo = await api.DefinirFundoDeReservaNaDoAsync(200m);
        Assert.Equal(200m, resumo.FundoDeReserva.NaDoNoArranque);
        Assert.Equal(resumo.Contas.Count, (await api.ResumoDasContasAsync()).Contas.Count);
    }

    [Fact]
    public async Task Seguro_previsto_emitido_e_anulado()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();
        // Both fractions take the default 500‰, so a 300 premium previews at 150 per fraction.
        await FracaoAsync(api, "A");
        await FracaoAsync(api, "B");

        var previsao = await api.PreverSeguroAsync(300m);
        Assert.All(previsao.Partes, p => Assert.Equal(150m, p.Valor));
        // The due date is one month from today, so the insurance year follows the calendar the
        // test runs on.
        var vencimento = DateOnly.FromDateTime(DateTime.Today).AddMonths(1);
        var seguro = await api.EmitirSeguroAsync(new PedidoDeSeguro(vencimento.Year, 300m, vencimento));
        // The single listed insurance covers both fractions.
        Assert.Equal(2, Assert.Single(await api.ListarSegurosAsync()).Fracoes);
        Assert.True((await api.AnularSeguroAsync(seguro.Id)).Anulado);
    }

    [Fact]
    public async Task Orcamento_com_rubricas_aprovado()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();

        // No 2025 budget exists until created, so the read returns null.
        Assert.Null(await api.OrcamentoDoAnoAsync(2025));
        await api.CriarOrcamentoAsync(2025);
        // Two items are added and Jardim is removed, leaving only Limpeza at 1200. That becomes
        // the approved annual total.
        var orcamento = await api.AcrescentarRubricaAsync(2025, new PedidoDeRubrica("Limpeza", 1200m));
        orcamento = await api.AcrescentarRubricaAsync(2025, new PedidoDeRubrica("Jardim", 600m));
        orcamento = await api.RemoverRubricaAsync(2025, orcamento.Rubricas.Single(r => r.Descricao == "Jardim").Id);
        orcamento = await api.AprovarOrcamentoAsync(2025, new PedidoDeAprovacao(new DateOnly(2025, 1, 20)));

        Assert.True(orcamento.Aprovado);
        Assert.Equal(1200m, (await api.OrcamentoDoAnoAsync(2025))!.TotalAnual);
        Assert.Single(await api.ListarOrcamentosAsync());
    }

    [Fact]
    public async Task Despesas_lancadas_pagas_anuladas_na_execucao_e_fornecedores()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();
        await api.CriarOrcamentoAsync(2025);
        // A 2025 budget with one item, then approved, supplies the rubric id the expense is booked
        // against.
        var rubrica = (await api.AcrescentarRubricaAsync(2025, new PedidoDeRubrica("Limpeza", 1200m))).Rubricas[0].Id;
        await api.AprovarOrcamentoAsync(2025, new PedidoDeAprovacao(new DateOnly(2025, 1, 20)));

        var fornecedor = await api.RegistarFornecedorAsync(new PedidoDeFornecedor("Limpa Bem", "123456789", "geral@limpa.test", "210000000"));
        await api.AlterarFornecedorAsync(fornecedor.Id, new PedidoDeFornecedor("Limpa Bem, Lda.", "123456789", "geral@limpa.test", "210000000"));
        var despesa = await api.LancarDespesaAsync(new PedidoDeDespesa(new DateOnly(2025, 2, 1), fornecedor.Id, "Limpeza de Fevereiro", 100m, rubrica, "FT 1"));
        // The correction changes the amount from 100 to 110, so once paid the year's execution
        // shows 110.
        despesa = await api.CorrigirDespesaAsync(despesa.Id, new PedidoDeDespesa(new DateOnly(2025, 2, 1), fornecedor.Id, "Limpeza de Fevereiro", 110m, rubrica, "FT 1"));
        Assert.True((await api.PagarDespesaAsync(despesa.Id, new DateOnly(2025, 2, 10), ContasDePagamento.DepositosAOrdem)).Paga);
        Assert.Equal(110m, (await api.ExecucaoDoAnoAsync(2025))!.TotalExecutado);
        // The payment is undone before the expense is annulled. The annulled expense still appears
        // in the year's list.
        Assert.False((await api.DesfazerPagamentoDeDespesaAsync(despesa.Id)).Paga);
        Assert.True((await api.AnularDespesaAsync(despesa.Id)).Anulada);
        Assert.Single(await api.ListarDespesasAsync(2025));

        // Deactivating and reactivating the supplier keeps the name given by the earlier change.
        Assert.False((await api.DesactivarFornecedorAsync(fornecedor.Id)).Activo);
        Assert.True((await api.ReactivarFornecedorAsync(fornecedor.Id)).Activo);
        Assert.Equal("Limpa Bem, Lda.", Assert.Single(await api.ListarFornecedoresAsync()).Nome);
    }

    [Fact]
    public async Task Documentos_carregados_descarregados_alterados_e_removidos_com_os_tipos()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();
        // Of two types created, one is renamed and the other removed. The list is checked with
        // Contains, so other types may exist besides it.
        var tipo = await api.CriarTipoDeDocumentoAsync("Contratos");
        await api.RenomearTipoDeDocumentoAsync(tipo.Id, "Contratos de manutenção");
        var sobra = await api.CriarTipoDeDocumentoAsync("Sobra");
        await api.RemoverTipoDeDocumentoAsync(sobra.Id);
        Assert.Contains(await api.TiposDeDocumentoAsync(), t => t.Nome == "Contratos de manutenção");

        // UTF-8 text that starts with a PDF header without being a real PDF. The download must
        // return the same bytes.
        byte[] conteudo = [.. "%PDF-1.4 contrato"u8];
        var documento = await api.CarregarDocumentoAsync(new PedidoDeDocumento(tipo.Id, "Contrato do elevador", Arranque, true),
            "elevador.pdf", "application/pdf", conteudo);
        Assert.Equal(conteudo, await api.FicheiroDoDocumentoAsync(documento.Id));
        // Changing the title keeps one document. Removing it leaves the list empty.
        await api.AlterarDocumentoAsync(documento.Id, new PedidoDeDocumento(tipo.Id, "Contrato do elevador 2025", Arranque, false));
        Assert.Equal("Contrato do elevador 2025", Assert.Single(await api.ListarDocumentosAsync()).Titulo);
        await api.RemoverDocumentoAsync(documento.Id);
        Assert.Empty(await api.ListarDocumentosAsync());
    }

    [Fact]
    public async Task Assembleia_convocada_realizada_com_deliberacao_votos_e_acta()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();
        // Fractions A at 600 and B at 400 make 1000 between them.
        var a = await FracaoAsync(api, "A", 600m);
        var b = await FracaoAsync(api, "B", 400m);
        var convocatoria = new PedidoDeConvocatoria("Ordinaria", new DateOnly(2025, 3, 10), new TimeOnly(20, 0), "Sala do condomínio", new DateOnly(2025, 2, 20));

        var assembleia = await api.ConvocarAssembleiaAsync(convocatoria);
        assembleia = await api.AcrescentarPontoAsync(assembleia.Id, new PedidoDePonto("Aprovar as contas", "Simples"));
        // Both fractions are registered present, then B is withdrawn, leaving A alone in the
        // attendance list.
        await api.RegistarPresencaAsync(assembleia.Id, new PedidoDePresenca(a.Id, false));
        await api.RegistarPresencaAsync(assembleia.Id, new PedidoDePresenca(b.Id, true));
        assembleia = await api.RetirarPresencaAsync(assembleia.Id, b.Id);
        Assert.Single(assembleia.Presencas);
        await api.RealizarAssembleiaAsync(assembleia.Id, "Primeira");
        assembleia = await api.DeliberarAsync(assembleia.Id, new PedidoDeDeliberacao(assembleia.Pontos[0].Id, "Aprovadas as contas."));
        // A single AFavor vote from A, the only fraction present, is enough for the deliberation
        // to read as approved.
        assembleia = await api.VotarAsync(assembleia.Id, assembleia.Deliberacoes[0].Id, new PedidoDeVoto(a.Id, "AFavor"));

        Assert.True((await api.AssembleiaAsync(assembleia.Id))!.Deliberacoes[0].Aprovada);
        Assert.True(EPdf(await api.ActaAsync(assembleia.Id)));
        // A second, extraordinary call reuses the request through with. Annulling it must change
        // its state.
        var outra = await api.ConvocarAssembleiaAsync(convocatoria with { Tipo = "Extraordinaria" });
        Assert.Equal(2, (await api.ListarAssembleiasAsync()).Count);
        Assert.NotEqual(outra.Estado, (await api.AnularAssembleiaAsync(outra.Id)).Estado);
    }
}
