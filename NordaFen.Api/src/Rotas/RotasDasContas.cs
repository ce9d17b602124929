/*
 * Maps five route groups onto Application services and passes route values, query values and
 * bodies through unchanged. Each group sets a minimum policy. For contas, orcamentos, despesas and
 * fornecedores that minimum is Membro, so any member can read, and each write adds
 * SoAdministrador. All of conta-corrente is for administrators only. Null results from services
 * become 404 through OuNaoEncontrado or Pdf, and a PDF is returned as a file.
 */
using NordaFen.Application.Contas;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Despesas;
using NordaFen.Application.Orcamentos;
using NordaFen.Contracts.Contas;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Despesas;
using NordaFen.Contracts.Orcamentos;
using static NordaFen.Api.Rotas.MapaDasRotas;

namespace NordaFen.Api.Rotas;

/// <summary>contas, conta-corrente (pagamentos, emissões e avisos), orcamentos, despesas e fornecedores.</summary>
public static class RotasDasContas
{
    public static void MapearContas(this IEndpointRouteBuilder rotas)
    {
        // Endpoints that add SoAdministrador to this group must pass both policies. Administrador
        // already requires the condominium claim that Membro checks, so in effect they need the
        // administrator role.
        var contas = rotas.MapGroup("contas").SoMembro();
        contas.MapGet("", (IContas servico, CancellationToken ct) => servico.ResumoAsync(ct));
        // de and ate are not in the route, so they bind from the query string as DateOnly. A
        // missing or unreadable value throws BadHttpRequestException, and because
        // ThrowOnBadRequest is on, TraduzirErrosAsync turns it into the "cannot read" message.
        contas.MapGet("{conta}/extrato", (string conta, DateOnly de, DateOnly ate, IContas servico, CancellationToken ct) =>
            servico.ExtratoAsync(conta, de, ate, ct));
        contas.MapPost("transferencias", (PedidoDeTransferencia pedido, IContas servico, CancellationToken ct) =>
            servico.TransferirAsync(pedido, ct)).SoAdministrador();
        // A transfer is cancelled by posting to its anulacao sub-path, not by a DELETE.
        contas.MapPost("transferencias/{transferenciaId:guid}/anulacao", (Guid transferenciaId, IContas servico,
            CancellationToken ct) => servico.AnularTransferenciaAsync(transferenciaId, ct)).SoAdministrador();
        contas.MapPut("fundo-de-reserva-na-do", (PedidoDeFundoDeReservaNaDo pedido, IContas servico, CancellationToken ct) =>
            servico.DefinirFundoDeReservaNaDoAsync(pedido, ct)).SoAdministrador();

        // The policy sits on the group, so every route below needs the administrator role, reads
        // included.
        var correntes = rotas.MapGroup("conta-corrente").SoAdministrador();
        correntes.MapGet("", (IConsultaDeContasCorrentes consulta, CancellationToken ct) => consulta.ResumoAsync(ct));
        // An unknown fraction makes ExtratoAsync return null, which becomes 404.
        correntes.MapGet("fracoes/{fracaoId:guid}", async (Guid fracaoId, IConsultaDeContasCorrentes consulta, CancellationToken ct) =>
            OuNaoEncontrado(await consulta.ExtratoAsync(fracaoId, ct)));
        correntes.MapPost("pagamentos", (PedidoDePagamento pedido, IRegistoDePagamentos registo, CancellationToken ct) =>
            registo.RegistarAsync(pedido, ct));
        correntes.MapGet("emissoes", (IEmissorDeQuotas emissor, CancellationToken ct) => emissor.ListarAsync(ct));
        correntes.MapPost("emissoes", (PedidoDeEmissaoDeQuotas pedido, IEmissorDeQuotas emissor, CancellationToken ct) =>
            emissor.EmitirAsync(pedido, ct));
        // The notices for one fraction in one issue. If Desenhar returns null, Pdf answers 404.
        correntes.MapGet("emissoes/{emissaoId:guid}/avisos/{fracaoId:guid}", async (Guid emissaoId, Guid fracaoId,
            IConsultaDeAvisos avisos, IDesenhadorDeAvisos desenhador, CancellationToken ct) =>
            Pdf(desenhador.Desenhar(await avisos.DoFracaoAsync(emissaoId, fracaoId, ct))));
        // The same, but one PDF for every notice in the issue.
        correntes.MapGet("emissoes/{emissaoId:guid}/avisos", async (Guid emissaoId, IConsultaDeAvisos avisos,
            IDesenhadorDeAvisos desenhador, CancellationToken ct) =>
            Pdf(desenhador.Desenhar(await avisos.DaEmissaoAsync(emissaoId, ct))));

        var orcamentos = rotas.MapGroup("orcamentos").SoMembro();
        orcamentos.MapGet("", (IOrcamentos servico, CancellationToken ct) => servico.ListarAsync(ct));
        // The :int constraint means a path such as orcamentos/abc matches no route and gets 404,
        // not 400.
        orcamentos.MapGet("{ano:int}", async (int ano, IOrcamentos servico, CancellationToken ct) =>
            OuNaoEncontrado(await servico.DoAnoAsync(ano, ct)));
        // A POST on a bare year creates the budget for that year, and it takes no body.
        orcamentos.MapPost("{ano:int}", (int ano, IOrcamentos servico, CancellationToken ct) =>
            servico.CriarAsync(ano, ct)).SoAdministrador();
        orcamentos.MapPost("{ano:int}/rubricas", (int ano, PedidoDeRubrica pedido, IOrcamentos servico, CancellationToken ct) =>
            servico.AcrescentarRubricaAsync(ano, pedido, ct)).SoAdministrador();
        orcamentos.MapDelete("{ano:int}/rubricas/{rubricaId:guid}", (int ano, Guid rubricaId, IOrcamentos servico,
            CancellationToken ct) => servico.RemoverRubricaAsync(ano, rubricaId, ct)).SoAdministrador();
        // Approval has its own sub-path and body, apart from editing the rubrics.
        orcamentos.MapPost("{ano:int}/aprovacao", (int ano, PedidoDeAprovacao pedido, IOrcamentos servico, CancellationToken ct) =>
            servico.AprovarAsync(ano, pedido, ct)).SoAdministrador();

        var despesas = rotas.MapGroup("despesas").SoMembro();
        despesas.MapGet("{ano:int}", (int ano, IDespesas servico, CancellationToken ct) => servico.DoAnoAsync(ano, ct));
        // A year with no execution data gives null, which becomes 404. The plain year listing
        // above is returned as it is.
        despesas.MapGet("{ano:int}/execucao", async (int ano, IConsultaDeExecucao consulta, CancellationToken ct) =>
            OuNaoEncontrado(await consulta.DoAnoAsync(ano, ct)));
        despesas.MapPost("", (PedidoDeDespesa pedido, IDespesas servico, CancellationToken ct) =>
            servico.LancarAsync(pedido, ct)).SoAdministrador();
        despesas.MapPut("{despesaId:guid}", (Guid despesaId, PedidoDeDespesa pedido, IDespesas servico, CancellationToken ct) =>
            servico.CorrigirAsync(despesaId, pedido, ct)).SoAdministrador();
        // Paying and undoing a payment share one path. POST records the payment and DELETE removes
        // it.
        despesas.MapPost("{despesaId:guid}/pagamento", (Guid despesaId, PedidoDePagamentoDeDespesa pedido, IDespesas servico,
            CancellationToken ct) => servico.PagarAsync(despesaId, pedido, ct)).SoAdministrador();
        despesas.MapDelete("{despesaId:guid}/pagamento", (Guid despesaId, IDespesas servico, CancellationToken ct) =>
            servico.DesfazerPagamentoAsync(despesaId, ct)).SoAdministrador();
        // Cancelling an expense is a POST to anulacao, separate from undoing its payment.
        despesas.MapPost("{despesaId:guid}/anulacao", (Guid despesaId, IDespesas servico, CancellationToken ct) =>
            servico.AnularAsync(despesaId, ct)).SoAdministrador();

        var fornecedores = rotas.MapGroup("fornecedores").SoMembro();
        fornecedores.MapGet("", (IFornecedores servico, CancellationToken ct) => servico.DoCondominioAsync(ct));
        fornecedores.MapPost("", (PedidoDeFornecedor pedido, IFornecedores servico, CancellationToken ct) =>
            servico.RegistarAsync(pedido, ct)).SoAdministrador();
        fornecedores.MapPut("{fornecedorId:guid}", (Guid fornecedorId, PedidoDeFornecedor pedido, IFornecedores servico,
            CancellationToken ct) => servico.AlterarAsync(fornecedorId, pedido, ct)).SoAdministrador();
        // Deactivation is a POST to desactivacao, and a DELETE on the same path reactivates the
        // supplier.
        fornecedores.MapPost("{fornecedorId:guid}/desactivacao", (Guid fornecedorId, IFornecedores servico, CancellationToken ct) =>
            servico.DesactivarAsync(fornecedorId, ct)).SoAdministrador();
        fornecedores.MapDelete("{fornecedorId:guid}/desactivacao", (Guid fornecedorId, IFornecedores servico, CancellationToken ct) =>
            servico.ReactivarAsync(fornecedorId, ct)).SoAdministrador();
    }
}
