using Microsoft.EntityFrameworkCore;
using NordaFen.Api.Autenticacao;
using NordaFen.Api.Rotas;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts;
using NordaFen.Infrastructure;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Api;

/// <summary>
/// Monta a API: o servidor (<c>Program</c>) e a aplicação de secretaria, que a corre no próprio
/// processo, constroem-na aqui. Devolve-a por arrancar — quem a chama ainda pode mexer nos
/// serviços (a secretaria acerta as <c>OpcoesDeEmail</c>) antes do <c>Run</c>/<c>StartAsync</c>.
/// </summary>
public static class AppDaApi
{
    public static async Task<WebApplication> ConstruirAsync(string[] args, Action<WebApplicationBuilder>? configurar = null)
    {
        CulturaDaAplicacao.Fixar();
        var construtor = WebApplication.CreateBuilder(args);
        // O endereço não se fixa aqui: vem de --urls, do ambiente, ou do configurar (a secretaria
        // usa http://127.0.0.1:0).
        configurar?.Invoke(construtor);

        construtor.Services.AddInfrastructure(construtor.Configuration);
        construtor.Services.AddAutenticacaoDaApi(construtor.Configuration);
        // Um corpo que não se lê chega ao tradutor de erros em vez de um 400 mudo.
        construtor.Services.Configure<RouteHandlerOptions>(opcoes => opcoes.ThrowOnBadRequest = true);

        var app = construtor.Build();

        if (app.Configuration.GetValue<bool>("Arranque:AplicarMigracoes"))
        {
            await using var ambito = app.Services.CreateAsyncScope();
            await ambito.ServiceProvider.GetRequiredService<NordaFenDbContext>().Database.MigrateAsync();
        }

        app.Use(TraduzirErrosAsync);
        if (app.Configuration.GetValue<bool?>("Arranque:RedireccionarParaHttps") != false)
            app.UseHttpsRedirection();
        app.UseAuthentication();
        app.UseAuthorization();

        app.MapearRotas();
        return app;
    }

    private const string Ilegivel = "O pedido não se consegue ler: os dados não vêm na forma esperada.";

    /// <summary>
    /// Os erros na forma que o cliente lê (<c>ClienteDaApi.ExtrairMensagemAsync</c>): uma string
    /// JSON com a mensagem. Pedido inválido é 400, em conflito é 409; o resto é 500 sem pormenores.
    /// </summary>
    private static async Task TraduzirErrosAsync(HttpContext contexto, RequestDelegate seguinte)
    {
        try
        {
            await seguinte(contexto);
        }
        catch (Exception erro) when (!contexto.Response.HasStarted && !contexto.RequestAborted.IsCancellationRequested)
        {
            var (estado, mensagem) = erro switch
            {
                PedidoInvalido => (StatusCodes.Status400BadRequest, erro.Message),
                PedidoEmConflito => (StatusCodes.Status409Conflict, erro.Message),
                BadHttpRequestException invalido => (invalido.StatusCode, Ilegivel),
                System.Text.Json.JsonException => (StatusCodes.Status400BadRequest, Ilegivel),
                _ => (StatusCodes.Status500InternalServerError, "Ocorreu um erro inesperado no servidor."),
            };
            if (estado >= StatusCodes.Status500InternalServerError)
                contexto.RequestServices.GetRequiredService<ILogger<WebApplication>>()
                    .LogError(erro, "Erro no pedido {Metodo} {Caminho}", contexto.Request.Method, contexto.Request.Path);

            contexto.Response.Clear();
            await Results.Json(mensagem, statusCode: estado).ExecuteAsync(contexto);
        }
    }
}
