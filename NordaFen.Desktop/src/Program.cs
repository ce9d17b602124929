/*
 * Starts the desktop app: it takes a single-instance guard, fixes the culture, prepares the data
 * folder and applies startup backups, then builds an in-process API host from in-memory settings
 * on a free loopback port. Once the API is listening, its real address is read back and handed to
 * a Photino Blazor window, which shares the data folder, protection and email configuration with
 * it. The API must start before the window is built, because only then does the address exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Photino.Blazor;
using Photino.NET;
using NordaFen.Api;
using NordaFen.Contracts;
using NordaFen.Desktop;
using NordaFen.Desktop.Actualizacoes;
using NordaFen.Desktop.Copias;
using NordaFen.Desktop.Email;
using NordaFen.Infrastructure.Comum;
using NordaFen.Shared;
using NordaFen.Shared.Servicos;

/// <summary>
/// Arranque da aplicação de secretaria — uma janela do sistema
/// operativo, à semelhança das aplicações habituais. Por dentro é o
/// mesmo sistema web, servido pela API que corre no próprio processo.
/// </summary>
internal static class Programa
{
    [STAThread]
    private static void Main(string[] args)
    {
        // A null result means another instance holds the guard, so this process exits without
        // starting anything; the using releases the guard when Main ends.
        using var instanciaUnica = InstanciaUnica.Tomar();
        if (instanciaUnica is null)
        {
            return;
        }

        // Tem de acontecer antes de qualquer formulário ser lido.
        CulturaDaAplicacao.Fixar();

        var dados = PastaDeDados.Garantir();

        // Called before the API host is built from the same data folder.
        CopiasNoArranque.Aplicar(dados);

        var api = AppDaApi.ConstruirAsync(args, (construtor) =>
        {
            // These entries join the host's configuration: the database file and token key come
            // from the data folder, and HTTPS redirection is off because the host listens on plain
            // HTTP only.
            construtor.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:NordaFen"] = "Data Source=" + dados.BaseDeDados,
                ["Jwt:Chave"] = dados.ChaveDosTokens(),
                ["Arranque:AplicarMigracoes"] = "true",
                ["Local:PrimeiraContaPeloEcra"] = "true",
                ["Arranque:RedireccionarParaHttps"] = "false",
                ["Logging:LogLevel:Default"] = "Warning",
            });
            // Port 0 lets the operating system choose a free port, so the real address is known
            // only after start.
            construtor.WebHost.UseUrls("http://127.0.0.1:0");
        }).GetAwaiter().GetResult();
        var protecao = new Protecao(dados);

        // Built after the host so it can read the host's registered email options, and applied
        // before the host starts.
        var configuracaoDoEmail = new ConfiguracaoDoEmailLocal(
            dados,
            protecao,
            api.Services.GetRequiredService<OpcoesDeEmail>());
        configuracaoDoEmail.Aplicar();

        api.StartAsync().GetAwaiter().GetResult();

        // With port 0, the first listed address carries the chosen port.
        string baseDaApi = api.Services.GetRequiredService<IServer>().Features
            .Get<IServerAddressesFeature>()!.Addresses.First();

        var construtorJanela = PhotinoBlazorAppBuilder.CreateDefault(args);
        construtorJanela.Services.AddLogging();
        construtorJanela.Services.AddSingleton<IFormFactor, FormFactor>();
        construtorJanela.Services.AddSingleton<IArmazemDeSessao>(new ArmazemEmFicheiro(dados, protecao));
        // Forcing one trailing slash makes relative request paths resolve under the base address
        // instead of replacing its last segment.
        construtorJanela.Services.AddServicosPartilhados(
            new Uri(baseDaApi.TrimEnd('/') + "/"));
        var janelaPrincipal = new JanelaPrincipal();
        construtorJanela.Services.AddSingleton<JanelaPrincipal>(janelaPrincipal);
        construtorJanela.Services.AddScoped<IDescarregador, DescarregadorNativo>();
        construtorJanela.RootComponents.Add<Routes>("#app");
        construtorJanela.Services.AddSingleton<PastaDeDados>(dados);
        construtorJanela.Services.AddSingleton<ServicoDeActualizacoes>();
        construtorJanela.Services.AddSingleton<ICopiasDeSeguranca, CopiasDeSeguranca>();
        construtorJanela.Services.AddSingleton<IConfiguracaoDoEmail>(configuracaoDoEmail);
        construtorJanela.RootComponents.Add<AvisoDeActualizacao>("#actualizacao");

        var janela = construtorJanela.Build();

        // The window exists only after Build, so the already registered instance receives it here.
        janelaPrincipal.Janela = janela.MainWindow;

        string icone = Path.Combine(
            AppContext.BaseDirectory,
            "Recursos",
            OperatingSystem.IsWindows() ? "icone.ico" : "icone-256.png");

        janela.MainWindow
            .SetLogVerbosity(0)
            .SetTitle("Galneno Condomínios")
            .SetIconFile(icone)
            .SetSize(1280, 860)
            .SetMinSize(900, 600)
            .Center();

        // Any unhandled exception is shown in a dialog with its full text.
        AppDomain.CurrentDomain.UnhandledException += (_, erro) =>
            janela.MainWindow.ShowMessage(
                "Erro", erro.ExceptionObject.ToString(), PhotinoDialogButtons.Ok, PhotinoDialogIcon.Info);

        // Run blocks until the window closes; only then is the API stopped.
        janela.Run();

        api.StopAsync().GetAwaiter().GetResult();
    }
}
