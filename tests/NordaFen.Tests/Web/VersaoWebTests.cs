using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Shared.Servicos;
using NordaFen.Tests.Api;
using NordaFen.Web;

namespace NordaFen.Tests.Web;

public class VersaoWebTests
{
    /// <summary>
    /// O Program da versão web como arranca: o link do convite tem página, com o Bootstrap e o
    /// descarregar.js da biblioteca, e o ClienteDaApi chega ao servidor da API de Api:Endereco.
    /// </summary>
    [Fact]
    public async Task O_link_do_convite_abre_a_pagina_e_as_paginas_chegam_a_api_pelo_endereco()
    {
        await using var api = await ApiDeEnsaio.ArrancarAsync();
        await using var web = new WebApplicationFactory<App>()
            .WithWebHostBuilder(h => h.UseSetting("Api:Endereco", api.Endereco.ToString()));
        var navegador = web.CreateClient();

        var pagina = await navegador.GetStringAsync("/definir-senha?convite=abc");
        Assert.Contains("_framework/blazor.web", pagina);
        Assert.NotEmpty(await navegador.GetByteArrayAsync("_content/NordaFen.Shared/lib/bootstrap/css/bootstrap.min.css"));
        Assert.NotEmpty(await navegador.GetByteArrayAsync("_content/NordaFen.Shared/js/descarregar.js"));

        // Um circuito: os serviços das páginas, com o armazém do navegador e sem os da secretaria.
        using var circuito = web.Services.CreateScope();
        Assert.NotNull(circuito.ServiceProvider.GetRequiredService<IArmazemDeSessao>());
        Assert.Null(circuito.ServiceProvider.GetService<ICopiasDeSeguranca>());
        await circuito.ServiceProvider.GetRequiredService<ClienteDaApi>()
            .CriarPrimeiraContaAsync("Gestora", ApiDeEnsaio.Email, ApiDeEnsaio.Senha);
        Assert.True(circuito.ServiceProvider.GetRequiredService<EstadoDeSessao>().Autenticado);
    }
}
