/*
 * Maps fracoes, condominios, condominos, abertura and seguros onto Application services. The
 * policy on each group decides access, and all of them except condominios are for administrators
 * only. Creating a condominium needs only a signed-in user, so a token issued before any choice is
 * enough. Reading and changing the current condominium rely on the condominium claim in the token.
 * Portal invitations go through IConvitesAoPortal, the same service that the anonymous
 * auth/definir-senha route uses.
 */
using NordaFen.Application.Abertura;
using NordaFen.Application.Comum;
using NordaFen.Application.Condominios;
using NordaFen.Application.Condominos;
using NordaFen.Application.Fracoes;
using NordaFen.Application.Portal;
using NordaFen.Application.Seguros;
using NordaFen.Contracts.Abertura;
using NordaFen.Contracts.Condominios;
using NordaFen.Contracts.Condominos;
using NordaFen.Contracts.Fracoes;
using NordaFen.Contracts.Seguros;
using static NordaFen.Api.Rotas.MapaDasRotas;

namespace NordaFen.Api.Rotas;

/// <summary>fracoes, condominios, condominos, abertura e seguros.</summary>
public static class RotasDoCondominio
{
    public static void MapearCondominio(this IEndpointRouteBuilder rotas)
    {
        // The policy on the group makes every fraction route, reads included, require the
        // administrator role.
        var fracoes = rotas.MapGroup("fracoes").SoAdministrador();
        // A null from DoCondominioAtualAsync becomes 404, not an empty list.
        fracoes.MapGet("", async (IConsultaDeFracoes consulta, CancellationToken ct) =>
            OuNaoEncontrado(await consulta.DoCondominioAtualAsync(ct)));
        fracoes.MapPost("", (PedidoDeFracao pedido, ICondominios condominios, CancellationToken ct) =>
            condominios.AdicionarFracaoAsync(pedido, ct));
        fracoes.MapPut("{fracaoId:guid}", (Guid fracaoId, PedidoDeFracao pedido, ICondominios condominios, CancellationToken ct) =>
            condominios.AlterarFracaoAsync(fracaoId, pedido, ct));
        fracoes.MapDelete("{fracaoId:guid}", (Guid fracaoId, ICondominios condominios, CancellationToken ct) =>
            condominios.RemoverFracaoAsync(fracaoId, ct));
        fracoes.MapGet("{fracaoId:guid}/titulares", (Guid fracaoId, ICondominos condominos, CancellationToken ct) =>
            condominos.TitularidadesAsync(fracaoId, ct));
        // A change of holder is posted as a new titular, while PUT on a titularidade corrects its
        // entry.
        fracoes.MapPost("{fracaoId:guid}/titulares", (Guid fracaoId, PedidoDeTitular pedido, ICondominos condominos, CancellationToken ct) =>
            condominos.MudarDeTitularAsync(fracaoId, pedido, ct));
        fracoes.MapPut("{fracaoId:guid}/titulares/{titularidadeId:guid}", (Guid fracaoId, Guid titularidadeId,
            PedidoDeCorrecaoDeEntrada pedido, ICondominos condominos, CancellationToken ct) =>
            condominos.CorrigirEntradaAsync(fracaoId, titularidadeId, pedido, ct));
        // The literal segment "ultimo" removes the most recent change. The :guid constraint on the
        // PUT above keeps the two paths apart.
        fracoes.MapDelete("{fracaoId:guid}/titulares/ultimo", (Guid fracaoId, ICondominos condominos, CancellationToken ct) =>
            condominos.DesfazerUltimaMudancaAsync(fracaoId, ct));

        // Criar um condomínio só pede quem esteja autenticado: fica com o acesso de administrador.
        var condominios = rotas.MapGroup("condominios");
        // Only authentication is required, so a token with no condominium works here. The
        // creator's id comes from the token's sub claim, and the same token still has no
        // condominium until the client goes through auth/condominio.
        condominios.MapPost("", (PedidoDeCondominio pedido, ICondominios servico, IUtilizadorAtual utilizador, CancellationToken ct) =>
            servico.CriarAsync(pedido, utilizador.Id, ct)).RequireAuthorization();
        // Reading the current condominium is open to any member, but changing it needs the
        // administrator role.
        condominios.MapGet("atual", async (ICondominios servico, CancellationToken ct) =>
            OuNaoEncontrado(await servico.AtualAsync(ct))).SoMembro();
        condominios.MapPut("atual", (PedidoDeCondominio pedido, ICondominios servico, CancellationToken ct) =>
            servico.AlterarAsync(pedido, ct)).SoAdministrador();

        // The list and every change to condominos need the administrator role.
        var condominos = rotas.MapGroup("condominos").SoAdministrador();
        condominos.MapGet("", (ICondominos servico, CancellationToken ct) => servico.DoCondominioAsync(ct));
        condominos.MapPost("", (PedidoDeRegistoDeCondomino pedido, ICondominos servico, CancellationToken ct) =>
            servico.RegistarAsync(pedido, ct));
        condominos.MapPut("{condominoId:guid}", (Guid condominoId, PedidoDeCondomino pedido, ICondominos servico, CancellationToken ct) =>
            servico.AlterarAsync(condominoId, pedido, ct));
        condominos.MapDelete("{condominoId:guid}", (Guid condominoId, ICondominos servico, CancellationToken ct) =>
            servico.RemoverAsync(condominoId, ct));
        // Invite, password reset and removal of access all go through IConvitesAoPortal and act on
        // the condomino in the path.
        condominos.MapPost("{condominoId:guid}/convite", (Guid condominoId, IConvitesAoPortal convites, CancellationToken ct) =>
            convites.ConvidarAsync(condominoId, ct));
        condominos.MapPost("{condominoId:guid}/repor-senha", (Guid condominoId, IConvitesAoPortal convites, CancellationToken ct) =>
            convites.ReporSenhaAsync(condominoId, ct));
        condominos.MapDelete("{condominoId:guid}/acesso", (Guid condominoId, IConvitesAoPortal convites, CancellationToken ct) =>
            convites.RetirarAcessoAsync(condominoId, ct));

        // The group policy makes all of abertura, reads included, require the administrator role.
        var abertura = rotas.MapGroup("abertura").SoAdministrador();
        abertura.MapGet("", async (IAbertura servico, CancellationToken ct) => OuNaoEncontrado(await servico.DoCondominioAsync(ct)));
        abertura.MapPost("meses", (PedidoDeMesesEmDivida pedido, IAbertura servico, CancellationToken ct) =>
            servico.AcrescentarMesesAsync(pedido, ct));
        abertura.MapPost("outras", (PedidoDeOutraDivida pedido, IAbertura servico, CancellationToken ct) =>
            servico.AcrescentarOutraAsync(pedido, ct));
        abertura.MapPut("{encargoId:guid}", (Guid encargoId, PedidoDeValorDeDivida pedido, IAbertura servico, CancellationToken ct) =>
            servico.CorrigirValorAsync(encargoId, pedido, ct));
        abertura.MapDelete("{encargoId:guid}", (Guid encargoId, IAbertura servico, CancellationToken ct) =>
            servico.RemoverAsync(encargoId, ct));
        // Paid months are added and removed here with their own ids, separate from the debt
        // entries above.
        abertura.MapPost("meses-pagos", (PedidoDeMesesPagos pedido, IAbertura servico, CancellationToken ct) =>
            servico.AcrescentarMesesPagosAsync(pedido, ct));
        abertura.MapDelete("meses-pagos/{pagamentoId:guid}", (Guid pagamentoId, IAbertura servico, CancellationToken ct) =>
            servico.RemoverMesesPagosAsync(pagamentoId, ct));

        var seguros = rotas.MapGroup("seguros").SoAdministrador();
        seguros.MapGet("", (ISeguros servico, CancellationToken ct) => servico.ListarAsync(ct));
        // previsao is a POST with a body and is separate from the POST on the group root, which
        // calls EmitirAsync.
        seguros.MapPost("previsao", (PedidoDePrevisaoDoSeguro pedido, ISeguros servico, CancellationToken ct) =>
            servico.PreverAsync(pedido, ct));
        seguros.MapPost("", (PedidoDeSeguro pedido, ISeguros servico, CancellationToken ct) => servico.EmitirAsync(pedido, ct));
        // A policy is cancelled by a POST to anulacao, not by a DELETE.
        seguros.MapPost("{seguroId:guid}/anulacao", (Guid seguroId, ISeguros servico, CancellationToken ct) =>
            servico.AnularAsync(seguroId, ct));
    }
}
