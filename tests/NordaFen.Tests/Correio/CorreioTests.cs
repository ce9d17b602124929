/*
 * Checks the API's mail paths against the local SMTP fixture: portal invitations, password reset
 * and receipts by email. ApiAsync points each test's API at that server. It either routes mail to
 * a test mailbox or sends to owners directly. CondominioAsync builds one fraction and owner per
 * address and issues January's quota. ReciboAsync issues a receipt for all a fraction owes.
 * Messages are read back per recipient from the server's .eml folder. The fixture is shared by the
 * class, so each test uses its own addresses.
 */
using System.Text.RegularExpressions;
using MimeKit;
using NordaFen.Contracts.Condominos;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Fracoes;
using NordaFen.Contracts.Recibos;
using NordaFen.Shared.Servicos;
using NordaFen.Tests.Api;

namespace NordaFen.Tests.Correio;

/// <summary>
/// O correio pela API a correr e pelo ClienteDaApi, com Email:* apontado ao servidor SMTP local:
/// convites ao portal, reposição da senha e recibos por email.
/// </summary>
public class CorreioTests(ServidorSmtpLocal servidor) : IClassFixture<ServidorSmtpLocal>
{
    /// <summary>
    /// The password the owner sets through the invitation link and then signs in with.
    /// </summary>
    private const string SenhaDoPortal = "Senha-Do-Portal-1";

    /// <summary>
    /// Given a test mailbox, sending to owners is switched off. A wrong SMTP password can be passed
    /// to make sending fail.
    /// </summary>
    private Task<ApiDeEnsaio> ApiAsync(string? ensaio = null, string senha = ServidorSmtpLocal.Senha) =>
        ApiDeEnsaio.ArrancarAsync(new Dictionary<string, string?>
        {
            // localhost: é o nome que o certificado do servidor local leva.
            ["Email:Servidor"] = "localhost",
            ["Email:Porta"] = servidor.Porta.ToString(),
            ["Email:Utilizador"] = ServidorSmtpLocal.Utilizador,
            ["Email:Senha"] = senha,
            ["Email:DestinoDeEnsaio"] = ensaio,
            ["Email:EnviarAosCondominos"] = (ensaio is null).ToString(),
            ["Portal:Endereco"] = "http://portal.nordafen.test",
        });

    /// <summary>Um condomínio com uma fracção por condómino (o email de cada um, ou nenhum) e a quota de Janeiro emitida.</summary>
    private static async Task<(ClienteDaApi Api, List<(Guid Fracao, Guid Condomino)> Fracoes)> CondominioAsync(
        ApiDeEnsaio ensaio, params string[] emails)
    {
        var (api, _) = await ensaio.AdministradorAsync();
        var fracoes = new List<(Guid, Guid)>();
        foreach (var email in emails)
        {
            // Designations run F0, F1 and so on, and permilage is split equally, e.g. two
            // addresses give 500 each. An empty string registers an owner with no address.
            var fracao = await api.AdicionarFracaoAsync(new PedidoDeFracao($"F{fracoes.Count}", null, 1000m / emails.Length, "Habitacao", null));
            var condomino = await api.RegistarCondominoAsync(new PedidoDeRegistoDeCondomino(
                new PedidoDeCondomino($"Condómino {fracoes.Count}", "910000000", email, "", ""), fracao.Id, new DateOnly(2025, 1, 1)));
            fracoes.Add((fracao.Id, condomino.Id));
        }
        await api.EmitirQuotasAsync(new PedidoDeEmissaoDeQuotas(2025, 1, new DateOnly(2025, 1, 8)));
        return (api, fracoes);
    }

    /// <summary>O recibo de tudo o que a fracção deve, como a página o propõe e emite.</summary>
    private static async Task<ReciboEmitido> ReciboAsync(ClienteDaApi api, Guid fracaoId)
    {
        // Debt is debited minus credited. After January's issue this is the quota itself, which
        // the proposal turns into lines.
        var extrato = await api.ExtratoAsync(fracaoId);
        var divida = extrato.TotalDebitado - extrato.TotalCreditado;
        var proposta = await api.ProporReciboAsync(new PedidoDePropostaDeRecibo(fracaoId, divida));
        return await api.EmitirReciboAsync(new PedidoDeRecibo(fracaoId, proposta.Valor, new DateOnly(2025, 1, 10),
            "Transferencia", ContasDeEntrada.DepositosAOrdem, "TRF",
            [.. proposta.Linhas.Select(l => new LinhaPedida(l.EncargoId, l.Tipo, l.Ano, l.Mes, l.Valor))]));
    }

    /// <summary>
    /// Takes the token after definir-senha?convite= from the plain-text body. The result is an
    /// empty string when no link is present.
    /// </summary>
    private static string Convite(MimeMessage mensagem) =>
        Regex.Match(mensagem.TextBody!, @"/definir-senha\?convite=(\S+)").Groups[1].Value;

    [Fact]
    public async Task Convite_da_a_senha_o_condomino_ve_o_seu_portal_e_a_senha_repoe_se()
    {
        const string email = "ana.portal@flores.test";
        await using var ensaio = await ApiAsync();
        var (api, fracoes) = await CondominioAsync(ensaio, email);
        var (fracao, ana) = fracoes[0];
        var recibo = await ReciboAsync(api, fracao);

        // Inviting marks the portal Convidado and, outside test mode, sends straight to the owner.
        // The token comes from that single message.
        var convite = await api.ConvidarParaOPortalAsync(ana);
        Assert.Equal(("Convidado", email, false), (convite.Portal.Estado, convite.Para, convite.Ensaio));
        var token = Convite(Assert.Single(servidor.MensagensPara(email)));

        // A separate session stands in for the owner. Setting the password returns the address;
        // signing in and choosing the only condominium open the owner's own portal.
        var (portal, sessao) = ensaio.NovaSessao();
        Assert.Equal(email, (await portal.DefinirSenhaAsync(token, SenhaDoPortal)).Email);
        await portal.EntrarAsync(email, SenhaDoPortal);
        await portal.EscolherCondominioAsync(Assert.Single(sessao.Condominios).Id);
        var meu = await portal.OMeuPortalAsync();
        Assert.Equal(fracao, Assert.Single(meu.Fracoes).FracaoId);
        Assert.Equal(recibo.Id, Assert.Single(meu.Recibos).Id);
        // The balance is 0 because the receipt issued beforehand covered everything owed.
        Assert.Equal(0m, (await portal.ExtratoDaMinhaFracaoAsync(fracao)).Saldo);
        Assert.True((await portal.PdfDoMeuReciboAsync(recibo.Id)).AsSpan().StartsWith("%PDF"u8));

        // A reposição manda outro link; o do convite já foi gasto.
        Assert.Equal("Activo", (await api.ReporSenhaDoPortalAsync(ana)).Portal.Estado);
        // The reset adds a second message. The invitation token is then rejected, and only the new
        // link sets the password.
        var reposicao = servidor.MensagensPara(email);
        Assert.Equal(2, reposicao.Count);
        var (outra, outraSessao) = ensaio.NovaSessao();
        await Assert.ThrowsAsync<ErroDaApi>(() => outra.DefinirSenhaAsync(token, "Outra-Senha-2"));
        await outra.DefinirSenhaAsync(Convite(reposicao[1]), "Outra-Senha-2");
        await outra.EntrarAsync(email, "Outra-Senha-2");
        await outra.EscolherCondominioAsync(Assert.Single(outraSessao.Condominios).Id);
        Assert.Equal(meu.Nome, (await outra.OMeuPortalAsync()).Nome);
    }

    [Fact]
    public async Task Recibo_segue_ao_emitir_ou_a_pedido_com_o_pdf_em_anexo()
    {
        const string email = "rui.recibos@flores.test";
        await using var ensaio = await ApiAsync();
        var (api, fracoes) = await CondominioAsync(ensaio, email);

        // Ligado: a página envia logo a seguir a emitir.
        Assert.True((await api.DefinirEnvioAoEmitirAsync(true)).EnviarAoEmitir);
        var estado = await api.EstadoDoEmailAsync();
        Assert.Equal((true, true), (estado.Configurado, estado.EnviarAoEmitir));
        var primeiro = await ReciboAsync(api, fracoes[0].Fracao);
        // The send reports Enviado, and the single message carries one attachment. Its name
        // matches the receipt file and its bytes match the PDF download.
        Assert.Equal(EstadosDoEnvio.Enviado, (await api.EnviarReciboPorEmailAsync(primeiro.Id)).Estado);
        var anexo = (MimePart)Assert.Single(Assert.Single(servidor.MensagensPara(email)).Attachments);
        using var pdf = new MemoryStream();
        anexo.Content.DecodeTo(pdf);
        Assert.Equal(primeiro.NomeDoFicheiro, anexo.FileName);
        Assert.Equal(await api.ReciboEmPdfAsync(primeiro.Id), pdf.ToArray());

        // Desligado: emite-se sem correio e envia-se depois, a pedido.
        Assert.False((await api.DefinirEnvioAoEmitirAsync(false)).EnviarAoEmitir);
        // With the setting off, February's receipt adds no message. Sending on demand adds a
        // second whose subject holds the receipt number.
        await api.EmitirQuotasAsync(new PedidoDeEmissaoDeQuotas(2025, 2, new DateOnly(2025, 2, 8)));
        var segundo = await ReciboAsync(api, fracoes[0].Fracao);
        Assert.Single(servidor.MensagensPara(email));
        await api.EnviarReciboPorEmailAsync(segundo.Id);
        Assert.Contains(segundo.Numero, servidor.MensagensPara(email)[1].Subject);
        // Every 2025 receipt ends with a last send in state Enviado.
        Assert.All(await api.RecibosDoAnoAsync(2025), r => Assert.Equal(EstadosDoEnvio.Enviado, r.UltimoEnvio?.Estado));
    }

    [Fact]
    public async Task Em_ensaio_o_correio_vai_para_a_caixa_de_ensaio_e_di_lo()
    {
        const string email = "eva.ensaio@flores.test", caixa = "caixa.de.ensaio@nordafen.test";
        await using var ensaio = await ApiAsync(ensaio: caixa);
        var (api, fracoes) = await CondominioAsync(ensaio, email);

        var convite = await api.ConvidarParaOPortalAsync(fracoes[0].Condomino);
        // In test mode, Para is the test mailbox while Destinatario keeps the owner's address, and
        // Ensaio is true.
        Assert.Equal((caixa, email, true), (convite.Para, convite.Destinatario, convite.Ensaio));
        var envio = await api.EnviarReciboPorEmailAsync((await ReciboAsync(api, fracoes[0].Fracao)).Id);
        Assert.Equal((EstadosDoEnvio.Enviado, caixa, email, true), (envio.Estado, envio.Para, envio.Destinatario, envio.Ensaio));

        // Nothing reaches the owner. The mailbox gets exactly the invitation and the receipt, each
        // subject prefixed [ENSAIO] and each body naming the real recipient.
        Assert.Empty(servidor.MensagensPara(email));
        Assert.All(servidor.MensagensPara(caixa), m =>
        {
            Assert.StartsWith("[ENSAIO]", m.Subject);
            Assert.Contains(email, m.TextBody!);
        });
        Assert.Equal(2, servidor.MensagensPara(caixa).Count);
    }

    [Fact]
    public async Task Sem_email_nao_se_envia_e_uma_senha_recusada_da_falhou_com_o_motivo()
    {
        const string email = "rita.falha@flores.test";
        // The first owner has an empty address. The wrong SMTP password makes the second owner's
        // sends fail authentication.
        await using var ensaio = await ApiAsync(senha: "senha-errada");
        var (api, fracoes) = await CondominioAsync(ensaio, "", email);

        var semEmail = await api.EnviarReciboPorEmailAsync((await ReciboAsync(api, fracoes[0].Fracao)).Id);
        // No address gives SemEmail with no Para. The second receipt fails, with the
        // authentication error text kept in Erro.
        Assert.Equal((EstadosDoEnvio.SemEmail, null), (semEmail.Estado, semEmail.Para));
        var falhou = await api.EnviarReciboPorEmailAsync((await ReciboAsync(api, fracoes[1].Fracao)).Id);
        Assert.Equal((EstadosDoEnvio.Falhou, email), (falhou.Estado, falhou.Para));
        Assert.Contains("Authentication", falhou.Erro);

        // O convite que não seguiu diz porquê e não deixa acesso gravado.
        var erro = await Assert.ThrowsAsync<ErroDaApi>(() => api.ConvidarParaOPortalAsync(fracoes[1].Condomino));
        Assert.Contains("não seguiu", erro.Message);
        Assert.Null((await api.ListarCondominosAsync()).Single(c => c.Email == email).Portal);
        Assert.Empty(servidor.MensagensPara(email));
    }
}
