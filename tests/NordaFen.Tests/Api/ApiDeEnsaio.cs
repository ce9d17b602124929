using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Api;
using NordaFen.Contracts.Condominios;
using NordaFen.Shared.Servicos;

namespace NordaFen.Tests.Api;

/// <summary>
/// A API como os programas a montam (<see cref="AppDaApi.ConstruirAsync"/>, migrações aplicadas)
/// numa base SQLite temporária em http://127.0.0.1:0, e os clientes das páginas — o
/// <see cref="ClienteDaApi"/> e o <see cref="EstadoDeSessao"/> como AddServicosPartilhados os junta.
/// Outras definições (o correio, outra base de dados) entram por <c>definicoes</c>; o que se tem de
/// acertar antes de arrancar (as OpcoesDeEmail, como faz a secretaria), por <c>antesDeArrancar</c>.
/// </summary>
public sealed class ApiDeEnsaio : IAsyncDisposable
{
    public const string ChaveDeEnsaio = "chave-dos-tokens-so-para-os-ensaios-0123456789";

    private readonly string _pasta;
    private readonly ServiceProvider _paginas;
    private readonly List<IServiceScope> _sessoes = [];

    public WebApplication App { get; }
    public Uri Endereco { get; }

    private ApiDeEnsaio(string pasta, WebApplication app, Uri endereco)
    {
        _pasta = pasta;
        App = app;
        Endereco = endereco;
        _paginas = new ServiceCollection().AddServicosPartilhados(endereco).BuildServiceProvider();
    }

    public static async Task<ApiDeEnsaio> ArrancarAsync(IDictionary<string, string?>? definicoes = null,
        Action<WebApplication>? antesDeArrancar = null)
    {
        var pasta = Directory.CreateTempSubdirectory("nordafen-api-").FullName;
        var valores = new Dictionary<string, string?>
        {
            ["ConnectionStrings:NordaFen"] = "Data Source=" + Path.Combine(pasta, "nordafen.db"),
            ["Jwt:Chave"] = ChaveDeEnsaio,
            ["Arranque:AplicarMigracoes"] = "true",
            ["Local:PrimeiraContaPeloEcra"] = "true",
            ["Arranque:RedireccionarParaHttps"] = "false",
            ["Logging:LogLevel:Default"] = "Warning",
        };
        foreach (var (chave, valor) in definicoes ?? new Dictionary<string, string?>())
            valores[chave] = valor;

        var app = await AppDaApi.ConstruirAsync([], construtor =>
        {
            construtor.Configuration.AddInMemoryCollection(valores);
            construtor.WebHost.UseUrls("http://127.0.0.1:0");
        });
        antesDeArrancar?.Invoke(app);
        await app.StartAsync();
        var endereco = app.Services.GetRequiredService<IServer>().Features
            .Get<IServerAddressesFeature>()!.Addresses.First();
        return new ApiDeEnsaio(pasta, app, new Uri(endereco.TrimEnd('/') + "/"));
    }

    /// <summary>Uma pessoa nas páginas: o seu âmbito, com o seu cliente e o seu estado de sessão.</summary>
    public (ClienteDaApi Api, EstadoDeSessao Sessao) NovaSessao()
    {
        var ambito = _paginas.CreateScope();
        _sessoes.Add(ambito);
        return (ambito.ServiceProvider.GetRequiredService<ClienteDaApi>(),
            ambito.ServiceProvider.GetRequiredService<EstadoDeSessao>());
    }

    public const string Email = "gestora@nordafen.test";
    public const string Senha = "Senha-Forte-123";

    /// <summary>A primeira conta da instalação, já dentro de um condomínio novo que administra.</summary>
    public async Task<(ClienteDaApi Api, EstadoDeSessao Sessao)> AdministradorAsync()
    {
        var (api, sessao) = NovaSessao();
        await api.CriarPrimeiraContaAsync("Gestora", Email, Senha);
        await api.CriarCondominioAsync(Condominio());
        return (api, sessao);
    }

    public static PedidoDeCondominio Condominio(string nif = "500000000") => new(
        "Edifício das Flores", "Rua das Flores, 1", nif, "PT50000201231234567890154",
        new DateOnly(2000, 1, 1), new DateOnly(2025, 1, 1), RegimesDeQuotas.ValorFixo, 40m, 4m, null,
        SaldoDepositosAOrdem: 1000m, SaldoFundoDeReserva: 500m, SaldoCaixa: 0m);

    public async ValueTask DisposeAsync()
    {
        foreach (var ambito in _sessoes)
            ambito.Dispose();
        await _paginas.DisposeAsync();
        await App.StopAsync();
        await App.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_pasta, recursive: true);
    }
}
