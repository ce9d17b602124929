/*
 * Maps the documentos and assembleias groups. Any member of the chosen condominium can read, and
 * each write adds SoAdministrador. For documents, whether the caller holds the administrator role
 * decides which documents are listed or can be downloaded. Upload arrives as multipart and is
 * unpacked by hand. The minutes PDF goes through two null checks, one for the data and one for the
 * drawing, and either gives 404.
 */
using System.Security.Claims;
using System.Text.Json;
using NordaFen.Application.Assembleias;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Documentos;
using NordaFen.Contracts.Assembleias;
using NordaFen.Contracts.Documentos;
using static NordaFen.Api.Autenticacao.RegistoDaAutenticacao;
using static NordaFen.Api.Rotas.MapaDasRotas;

namespace NordaFen.Api.Rotas;

/// <summary>documentos (com os tipos) e assembleias (com a acta).</summary>
public static class RotasDoArquivo
{
    public static void MapearArquivo(this IEndpointRouteBuilder rotas)
    {
        // Quem não administra só vê os documentos visíveis aos condóminos.
        var documentos = rotas.MapGroup("documentos").SoMembro();
        // The flag is true for anyone without the administrator role and asks only for documents
        // visible to condominos.
        documentos.MapGet("", (ClaimsPrincipal quem, IArquivoDeDocumentos arquivo, CancellationToken ct) =>
            arquivo.ListarAsync(!quem.IsInRole(Administrador), ct));
        // The same flag is applied to download by id, so a member cannot fetch a hidden document
        // by knowing its id. A null becomes 404.
        documentos.MapGet("{documentoId:guid}/ficheiro", async (Guid documentoId, ClaimsPrincipal quem,
            IArquivoDeDocumentos arquivo, CancellationToken ct) =>
            await arquivo.FicheiroAsync(documentoId, !quem.IsInRole(Administrador), ct) is { } ficheiro
                ? Results.File(ficheiro.Conteudo, ficheiro.TipoDeConteudo, ficheiro.NomeDoFicheiro)
                : Results.NotFound());
        // Multipart: os dados do registo em JSON na parte "dados", o ficheiro na parte "ficheiro".
        documentos.MapPost("", async (HttpRequest pedido, IArquivoDeDocumentos arquivo, CancellationToken ct) =>
        {
            // The handler takes HttpRequest, so minimal APIs bind no body here, and the form is
            // read explicitly.
            var formulario = await pedido.ReadFormAsync(ct);
            // JsonSerializerOptions.Web reads camelCase names without regard to case. Malformed
            // JSON throws JsonException, which becomes 400, and the literal null gives null.
            var dados = formulario["dados"].FirstOrDefault() is { } json
                ? JsonSerializer.Deserialize<PedidoDeDocumento>(json, JsonSerializerOptions.Web)
                : null;
            // A missing "dados" part or a missing "ficheiro" part both end in the same 400.
            if (dados is null || formulario.Files["ficheiro"] is not { } ficheiro)
                throw new PedidoInvalido("O documento chega com os dados e com o ficheiro.");

            // The whole file is held in memory before it is passed on as a byte array.
            using var conteudo = new MemoryStream();
            await ficheiro.CopyToAsync(conteudo, ct);
            // The file name is the one the client sent in the multipart part.
            return await arquivo.CarregarAsync(dados, ficheiro.FileName, conteudo.ToArray(), ct);
        }).SoAdministrador();
        documentos.MapPut("{documentoId:guid}", (Guid documentoId, PedidoDeDocumento pedido, IArquivoDeDocumentos arquivo,
            CancellationToken ct) => arquivo.AlterarAsync(documentoId, pedido, ct)).SoAdministrador();
        documentos.MapDelete("{documentoId:guid}", (Guid documentoId, IArquivoDeDocumentos arquivo, CancellationToken ct) =>
            arquivo.RemoverAsync(documentoId, ct)).SoAdministrador();
        // Document types are for administrators only, even for reading, unlike the document list.
        documentos.MapGet("tipos", (IArquivoDeDocumentos arquivo, CancellationToken ct) => arquivo.TiposAsync(ct)).SoAdministrador();
        documentos.MapPost("tipos", (PedidoDeTipoDeDocumento pedido, IArquivoDeDocumentos arquivo, CancellationToken ct) =>
            arquivo.CriarTipoAsync(pedido, ct)).SoAdministrador();
        documentos.MapPut("tipos/{tipoId:guid}", (Guid tipoId, PedidoDeTipoDeDocumento pedido, IArquivoDeDocumentos arquivo,
            CancellationToken ct) => arquivo.RenomearTipoAsync(tipoId, pedido, ct)).SoAdministrador();
        documentos.MapDelete("tipos/{tipoId:guid}", (Guid tipoId, IArquivoDeDocumentos arquivo, CancellationToken ct) =>
            arquivo.RemoverTipoAsync(tipoId, ct)).SoAdministrador();

        var assembleias = rotas.MapGroup("assembleias").SoMembro();
        assembleias.MapGet("", (IAssembleias servico, CancellationToken ct) => servico.ListarAsync(ct));
        assembleias.MapGet("{id:guid}", async (Guid id, IAssembleias servico, CancellationToken ct) =>
            OuNaoEncontrado(await servico.PorIdAsync(id, ct)));
        // A null acta gives 404 before anything is drawn, and a null drawing gives 404 through
        // Pdf.
        assembleias.MapGet("{id:guid}/acta", async (Guid id, IConsultaDeActas actas, IDesenhadorDeActas desenhador,
            CancellationToken ct) => await actas.DaAssembleiaAsync(id, ct) is { } acta
                ? Pdf(desenhador.Desenhar(acta))
                : Results.NotFound());
        assembleias.MapPost("", (PedidoDeConvocatoria pedido, IAssembleias servico, CancellationToken ct) =>
            servico.ConvocarAsync(pedido, ct)).SoAdministrador();
        assembleias.MapPost("{id:guid}/pontos", (Guid id, PedidoDePonto pedido, IAssembleias servico, CancellationToken ct) =>
            servico.AcrescentarPontoAsync(id, pedido, ct)).SoAdministrador();
        // Attendance is added per request body and removed per fraction in the path.
        assembleias.MapPost("{id:guid}/presencas", (Guid id, PedidoDePresenca pedido, IAssembleias servico, CancellationToken ct) =>
            servico.RegistarPresencaAsync(id, pedido, ct)).SoAdministrador();
        assembleias.MapDelete("{id:guid}/presencas/{fracaoId:guid}", (Guid id, Guid fracaoId, IAssembleias servico,
            CancellationToken ct) => servico.RetirarPresencaAsync(id, fracaoId, ct)).SoAdministrador();
        assembleias.MapPost("{id:guid}/realizacao", (Guid id, PedidoDeRealizacao pedido, IAssembleias servico, CancellationToken ct) =>
            servico.RealizarAsync(id, pedido, ct)).SoAdministrador();
        assembleias.MapPost("{id:guid}/deliberacoes", (Guid id, PedidoDeDeliberacao pedido, IAssembleias servico,
            CancellationToken ct) => servico.DeliberarAsync(id, pedido, ct)).SoAdministrador();
        // Votes belong to a single deliberation in the assembly, so both ids are in the path.
        assembleias.MapPost("{id:guid}/deliberacoes/{deliberacaoId:guid}/votos", (Guid id, Guid deliberacaoId,
            PedidoDeVoto pedido, IAssembleias servico, CancellationToken ct) =>
            servico.VotarAsync(id, deliberacaoId, pedido, ct)).SoAdministrador();
        // Cancelling an assembly is a POST to anulacao, like the other cancellations in this API.
        assembleias.MapPost("{id:guid}/anulacao", (Guid id, IAssembleias servico, CancellationToken ct) =>
            servico.AnularAsync(id, ct)).SoAdministrador();
    }
}
