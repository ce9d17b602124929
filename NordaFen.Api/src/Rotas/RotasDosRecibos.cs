/*
 * Maps the HTTP endpoints for receipts and for the owner's own portal onto two route groups:
 * "recibos", passed through SoAdministrador, and "eu", passed through SoMembro. Each handler takes
 * route values, the JSON body and the request's cancellation token and hands them to IRecibos,
 * IEnvioDeRecibos or IPortal. Most results go back as the service returns them. The rest are
 * awaited first, then passed to OuNaoEncontrado or Pdf from MapaDasRotas, or turned into a file
 * response.
 */
using NordaFen.Application.Portal;
using NordaFen.Application.Recibos;
using NordaFen.Contracts.Recibos;
using static NordaFen.Api.Rotas.MapaDasRotas;

namespace NordaFen.Api.Rotas;

/// <summary>recibos (com o e-mail, a configuração e a assinatura) e eu — o portal do condómino.</summary>
public static class RotasDosRecibos
{
    /// <summary>
    /// The ":guid" constraints keep a segment that is not a GUID from matching these routes, so
    /// such a request gets a routing 404 and never reaches a handler.
    /// </summary>
    public static void MapearRecibos(this IEndpointRouteBuilder rotas)
    {
        var recibos = rotas.MapGroup("recibos").SoAdministrador();
        recibos.MapPost("proposta", (PedidoDePropostaDeRecibo pedido, IRecibos servico, CancellationToken ct) =>
            servico.ProporAsync(pedido, ct));
        recibos.MapPost("", (PedidoDeRecibo pedido, IRecibos servico, CancellationToken ct) => servico.EmitirAsync(pedido, ct));
        // The year is not in the template, so it comes from the query string, as in
        // "recibos?ano=2024". If it is missing or not an integer, minimal API binding rejects the
        // request with 400.
        recibos.MapGet("", (int ano, IRecibos servico, CancellationToken ct) => servico.DoAnoAsync(ano, ct));
        // The service call is awaited because OuNaoEncontrado takes the finished result, not the
        // task.
        recibos.MapPost("{reciboId:guid}/anulacao", async (Guid reciboId, PedidoDeAnulacaoDeRecibo pedido, IRecibos servico,
            CancellationToken ct) => OuNaoEncontrado(await servico.AnularAsync(reciboId, pedido, ct)));
        recibos.MapPut("{reciboId:guid}/data", async (Guid reciboId, PedidoDeCorrecaoDeData pedido, IRecibos servico,
            CancellationToken ct) => OuNaoEncontrado(await servico.CorrigirDataAsync(reciboId, pedido, ct)));
        // Forgiving and undoing share one path and differ only by verb. The DELETE takes no body.
        recibos.MapPost("dividas/{encargoId:guid}/perdao", (Guid encargoId, PedidoDePerdao pedido, IRecibos servico,
            CancellationToken ct) => servico.PerdoarAsync(encargoId, pedido, ct));
        recibos.MapDelete("dividas/{encargoId:guid}/perdao", (Guid encargoId, IRecibos servico, CancellationToken ct) =>
            servico.DesfazerPerdaoAsync(encargoId, ct));
        recibos.MapGet("{reciboId:guid}/pdf", async (Guid reciboId, IRecibos servico, CancellationToken ct) =>
            Pdf(await servico.PdfAsync(reciboId, ct)));

        recibos.MapGet("email", (IEnvioDeRecibos envio, CancellationToken ct) => envio.EstadoAsync(ct));
        // Only the Ligado flag of the body reaches the service.
        recibos.MapPut("email", (PedidoDeEnvioAoEmitir pedido, IEnvioDeRecibos envio, CancellationToken ct) =>
            envio.DefinirEnvioAoEmitirAsync(pedido.Ligado, ct));
        recibos.MapPost("{reciboId:guid}/envio", (Guid reciboId, IEnvioDeRecibos envio, CancellationToken ct) =>
            envio.EnviarAsync(reciboId, ct));

        recibos.MapGet("configuracao", (IRecibos servico, CancellationToken ct) => servico.ConfiguracaoAsync(ct));
        recibos.MapPut("configuracao", (PedidoDeConfiguracaoDosRecibos pedido, IRecibos servico, CancellationToken ct) =>
            servico.ConfigurarAsync(pedido, ct));
        recibos.MapPut("configuracao/assinatura", (PedidoDeAssinatura pedido, IRecibos servico, CancellationToken ct) =>
            servico.GuardarAssinaturaAsync(pedido, ct));
        recibos.MapDelete("configuracao/assinatura", (IRecibos servico, CancellationToken ct) => servico.RemoverAssinaturaAsync(ct));
        // A null signature becomes a 404. Otherwise the stored bytes go out with their stored
        // content type.
        recibos.MapGet("configuracao/assinatura", async (IRecibos servico, CancellationToken ct) =>
            await servico.AssinaturaAsync(ct) is { } assinatura
                ? Results.File(assinatura.Imagem, assinatura.TipoDeConteudo)
                : Results.NotFound());

        // O portal: o condómino só vê o que é seu; os serviços filtram pelo utilizador do token.
        var eu = rotas.MapGroup("eu").SoMembro();
        eu.MapGet("", (IPortal portal, CancellationToken ct) => portal.OMeuAsync(ct));
        eu.MapGet("fracoes/{fracaoId:guid}/extrato", async (Guid fracaoId, IPortal portal, CancellationToken ct) =>
            OuNaoEncontrado(await portal.ExtratoAsync(fracaoId, ct)));
        // The third argument sets the download file name. The content type is always PDF here.
        eu.MapGet("recibos/{reciboId:guid}/pdf", async (Guid reciboId, IPortal portal, CancellationToken ct) =>
            await portal.PdfDoReciboAsync(reciboId, ct) is { } recibo
                ? Results.File(recibo.Pdf, "application/pdf", recibo.NomeDoFicheiro)
                : Results.NotFound());
    }
}
