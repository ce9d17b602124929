using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.ContasCorrentes;

/// <summary>
/// A leitura e a escrita da criação de pagamento, ligadas em sequência: lê a fração — no
/// condomínio escolhido — e o que está por pagar no seu condomínio, cria o
/// <see cref="Pagamento"/> (o agregado que valida o valor e o modo), imputa-lhe o que pede
/// conforme o modo, e guarda tudo.
///
/// <para>
/// Grava só o pagamento e as <c>Imputacao</c>ões — nunca o estado do encargo, que é
/// derivado. Uma fração de outro condomínio não chega a ser lida (o filtro
/// global), pelo que aparece como não existente — o que não deixa dizer que o
/// número é de outro.
/// </para>
/// </summary>
public sealed class RegistoDePagamentos : IRegistoDePagamentos
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public RegistoDePagamentos(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    /// <summary>
    /// Rejects the request before touching the database when there is no chosen complex or the
    /// method name is unknown. The amount left unapplied after settling open charges is returned as
    /// PorImputar rather than discarded.
    /// </summary>
    public async Task<RespostaDePagamento> RegistarAsync(PedidoDePagamento pedido, CancellationToken ct = default)
    {
        // O filtro por condomínio já deixaria ler o da sessão sozinho; mas pedimos explicitamente,
        // para o id vazio (sem condomínio dado) falhar com aviso directo e não por acaso.
        if (_condominioAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        // O nome do modo vem do HTTP: tem de ser um dos conhecidos. Um nome desconhecido não
        // chega a ser pagamento — não é, por omissão, um dos modos.
        if (!Enum.TryParse<ModoDePagamento>(pedido.Modo, ignoreCase: true, out var modo))
        {
            throw new PedidoInvalido(
                $"Modo de pagamento desconhecido: '{pedido.Modo}'. "
                + $"Esperado um de {string.Join(", ", Enum.GetNames<ModoDePagamento>())}.");
        }

        var fracao = await _db.Fracoes
            .SingleOrDefaultAsync(f => f.Id == pedido.FracaoId, ct)
            ?? throw new PedidoInvalido("A fracção não existe neste condomínio.");

        Pagamento pagamento;
        try
        {
            pagamento = new Pagamento(fracao, pedido.Valor, pedido.Data, modo, pedido.Referencia);
        }
        catch (ArgumentOutOfRangeException)
        {
            throw new PedidoInvalido("Um pagamento tem de ter valor positivo.");
        }

        // O que está por pagar: os lançamentos por anular desta fracção com restante. O
        // mais antigo primeiro — por quando venceu, e entre quitados pelo desempate por
        // emissão, para o resultado de dois encargos do mesmo dia ser o mesmo. Um encargo
        // anulado não se liquida; quem o anulou já se encarregou das Imputacaoões que tinha.
        var emAberto = await _db.Encargos
            .Where(e => e.FracaoId == fracao.Id && !e.Anulado && e.ValorLiquidado + e.ValorPerdoado < e.Valor)
            .OrderBy(e => e.DataDeVencimento)
            .ThenBy(e => e.DataDeEmissao)
            .ToListAsync(ct);

        // Relies on emAberto being sorted oldest first, so the amount settles the earliest charges
        // before later ones.
        pagamento.ImputarAutomaticamente(emAberto);

        _db.Pagamentos.Add(pagamento);

        // Saves the payment and its Imputacao records in one call, so either both are stored or
        // neither is.
        await _db.SaveChangesAsync(ct);

        // Each Imputacao points at a charge from emAberto, so Single finds exactly one match
        // there; an imputation to any other charge would throw here.
        var liquidados = pagamento.Imputacoes.Select(i => new EncargoLiquidado(
            i.EncargoId,
            emAberto.Single(e => e.Id == i.EncargoId).Descricao,
            i.Valor)).ToList();

        return new RespostaDePagamento(
            pagamento.Id,
            pagamento.Valor,
            pagamento.ValorImputado,
            pagamento.PorImputar,
            liquidados);
    }
}
