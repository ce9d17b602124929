using static NordaFen.Api.Autenticacao.RegistoDaAutenticacao;

namespace NordaFen.Api.Rotas;

/// <summary>
/// Cada rota que o <c>ClienteDaApi</c> chama, agrupada pelo prefixo, sobre o serviço da
/// Application que a serve. As rotas só traduzem HTTP; as regras estão nos serviços.
/// </summary>
public static class MapaDasRotas
{
    public static void MapearRotas(this IEndpointRouteBuilder rotas)
    {
        rotas.MapearAutenticacao();
        rotas.MapearCondominio();
        rotas.MapearRecibos();
        rotas.MapearContas();
        rotas.MapearArquivo();
    }

    /// <summary>Só quem administra o condomínio escolhido (os outros recebem 403).</summary>
    internal static TBuilder SoAdministrador<TBuilder>(this TBuilder rota) where TBuilder : IEndpointConventionBuilder =>
        rota.RequireAuthorization(Administrador);

    /// <summary>Quem tem acesso ao condomínio escolhido, com qualquer papel.</summary>
    internal static TBuilder SoMembro<TBuilder>(this TBuilder rota) where TBuilder : IEndpointConventionBuilder =>
        rota.RequireAuthorization(Membro);

    /// <summary>A resposta nula de um serviço é 404.</summary>
    internal static IResult OuNaoEncontrado<T>(T? valor) =>
        valor is null ? Results.NotFound() : Results.Ok(valor);

    /// <summary>Um PDF desenhado, ou 404 quando não há de onde o desenhar.</summary>
    internal static IResult Pdf(byte[]? pdf, string? nomeDoFicheiro = null) =>
        pdf is null ? Results.NotFound() : Results.File(pdf, "application/pdf", nomeDoFicheiro);
}
