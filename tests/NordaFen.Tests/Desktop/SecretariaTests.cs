/*
 * Tests the desktop secretaria pieces that keep their state in the local data folder: the saved
 * session, the single-instance lock, the local email account and the update notice. Each test
 * first creates a PastaDeEnsaio, which points PastaDeDados.Variavel at a new temporary folder and
 * deletes that folder on disposal. The "Pasta de dados" collection runs these tests one at a time
 * because that variable belongs to the whole process. The email test talks to the
 * ServidorSmtpLocal class fixture, and the update test serves a JSON file from the temporary
 * folder through a Python script.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NordaFen.Desktop;
using NordaFen.Desktop.Actualizacoes;
using NordaFen.Desktop.Copias;
using NordaFen.Desktop.Email;
using NordaFen.Infrastructure.Comum;
using NordaFen.Shared.Servicos;
using NordaFen.Tests.Correio;

namespace NordaFen.Tests.Desktop;

[Collection("Pasta de dados")]
public class SecretariaTests(ServidorSmtpLocal smtp) : IClassFixture<ServidorSmtpLocal>
{
    [Fact]
    public async Task A_sessao_guardada_sobrevive_e_um_ficheiro_mexido_vale_nenhuma()
    {
        using var pasta = new PastaDeEnsaio();
        var dados = PastaDeDados.Garantir();
        var sessao = new SessaoGuardada("token-de-acesso", DateTimeOffset.UtcNow.AddMinutes(10), "token-de-renovacao",
            DateTimeOffset.UtcNow.AddDays(7), "Gestora", [], null, null, null);

        await new ArmazemEmFicheiro(dados, new Protecao(dados)).GuardarAsync(sessao);
        var lida = await new ArmazemEmFicheiro(dados, new Protecao(dados)).LerAsync();

        // Only the two tokens and the name are compared, which is enough to show that a second
        // store instance reads what the first one wrote.
        Assert.Equal((sessao.Token, sessao.TokenDeRenovacao, sessao.Nome), (lida!.Token, lida.TokenDeRenovacao, lida.Nome));
        var guardado = await File.ReadAllTextAsync(dados.Sessao);
        Assert.DoesNotContain("token-de-renovacao", guardado);
        // Swapping the last four characters corrupts the protected content, and the store is
        // expected to answer null for such a file rather than throw.
        await File.WriteAllTextAsync(dados.Sessao, guardado[..^4] + "AAAA");
        Assert.Null(await new ArmazemEmFicheiro(dados, new Protecao(dados)).LerAsync());
    }

    [Fact]
    public void Uma_segunda_instancia_nao_arranca_enquanto_a_primeira_a_tem()
    {
        using var pasta = new PastaDeEnsaio();

        // The lock is released on Dispose: while the first handle is alive Tomar answers null, and
        // after the block ends a new Tomar succeeds.
        using (var primeira = InstanciaUnica.Tomar())
        {
            Assert.NotNull(primeira);
            Assert.Null(InstanciaUnica.Tomar());
        }
        using var depois = InstanciaUnica.Tomar();
        Assert.NotNull(depois);
    }

    [Fact]
    public async Task A_conta_de_email_fica_com_a_senha_protegida_e_passa_para_as_opcoes_da_api()
    {
        using var pasta = new PastaDeEnsaio();
        var dados = PastaDeDados.Garantir();
        var pedido = new PedidoDeConfiguracaoDoEmail("localhost", smtp.Porta, ServidorSmtpLocal.Utilizador, ServidorSmtpLocal.Senha, false);
        // The account is written through one instance and applied through another with fresh
        // options, so it must survive on disk.
        await new ConfiguracaoDoEmailLocal(dados, new Protecao(dados), new OpcoesDeEmail()).GravarAsync(pedido);

        var opcoes = new OpcoesDeEmail();
        var email = new ConfiguracaoDoEmailLocal(dados, new Protecao(dados), opcoes);
        email.Aplicar();

        Assert.Equal(new ConfiguracaoDoEmail("localhost", smtp.Porta, ServidorSmtpLocal.Utilizador, true, false), await email.LerAsync());
        Assert.DoesNotContain(ServidorSmtpLocal.Senha, await File.ReadAllTextAsync(dados.Email));
        // Aplicar fills the options with the unprotected password and uses the account's user as
        // the test destination.
        Assert.Equal(("localhost", ServidorSmtpLocal.Utilizador, ServidorSmtpLocal.Senha, ServidorSmtpLocal.Utilizador),
            (opcoes.Servidor, opcoes.Utilizador, opcoes.Senha, opcoes.DestinoDeEnsaio));

        // Sem senha no pedido fica a guardada; o ensaio chega ao servidor local.
        await email.EnsaiarAsync(pedido with { Senha = null! });
        Assert.Single(smtp.MensagensPara(ServidorSmtpLocal.Utilizador));
        // The local server refuses a wrong password, and the failure reaches the caller as
        // InvalidOperationException with the authentication text in its message.
        var recusado = await Assert.ThrowsAsync<InvalidOperationException>(() => email.EnsaiarAsync(pedido with { Senha = "outra" }));
        Assert.Contains("Authentication", recusado.Message);

        // ApagarAsync clears both the password held in the options and the stored account, which
        // LerAsync then reports as an empty string.
        await email.ApagarAsync();
        Assert.Null(opcoes.Senha);
        Assert.Equal("", (await email.LerAsync()).Conta);
    }

    [Fact]
    public async Task O_aviso_de_actualizacao_aparece_so_para_uma_versao_mais_nova()
    {
        using var pasta = new PastaDeEnsaio();
        using var servidor = Process.Start(new ProcessStartInfo("/usr/bin/python3")
        {
            ArgumentList = { Guiao("stubs/actualizacoes/servidor.py"), pasta.Caminho },
            RedirectStandardOutput = true,
        })!;
        try
        {
            // The script's first output line is taken as the base address, so it must end with a
            // slash for "versao.json" to be appended directly.
            var endereco = await servidor.StandardOutput.ReadLineAsync();
            Environment.SetEnvironmentVariable(ServicoDeActualizacoes.Variavel, endereco + "versao.json");
            var servicos = new ServiceCollection().AddLogging().AddHttpClient()
                .AddSingleton<ServicoDeActualizacoes>().BuildServiceProvider();

            // Rewrites versao.json before each render, so one running server serves every version;
            // waiting on QuiescenceTask lets the component's asynchronous check finish before its
            // HTML is read.
            async Task<string> AvisoAsync(string versao)
            {
                await File.WriteAllTextAsync(Path.Combine(pasta.Caminho, "versao.json"),
                    $$"""{ "versao": "{{versao}}", "endereco": "http://127.0.0.1/nova" }""");
                await using var html = new HtmlRenderer(servicos, servicos.GetRequiredService<ILoggerFactory>());
                return await html.Dispatcher.InvokeAsync(async () =>
                {
                    var aviso = await html.RenderComponentAsync<AvisoDeActualizacao>();
                    await aviso.QuiescenceTask;
                    return aviso.ToHtmlString();
                });
            }

            Assert.Contains("99.0.0", await AvisoAsync("99.0.0"));
            // With the program's own assembly version, the notice must not render its alert.
            Assert.DoesNotContain("alert", await AvisoAsync(typeof(CopiasNoArranque).Assembly.GetName().Version!.ToString()));
        }
        finally
        {
            // Runs even when an assertion fails, so the variable is cleared and the script is
            // stopped.
            Environment.SetEnvironmentVariable(ServicoDeActualizacoes.Variavel, null);
            servidor.Kill();
        }
    }

    private static string Guiao(string caminho)
    {
        // Climbs from the output folder through each parent until the relative path exists, and
        // throws once the root has been passed.
        for (var pasta = new DirectoryInfo(AppContext.BaseDirectory); pasta is not null; pasta = pasta.Parent)
        {
            if (File.Exists(Path.Combine(pasta.FullName, caminho)))
                return Path.Combine(pasta.FullName, caminho);
        }
        throw new FileNotFoundException(caminho);
    }
}
