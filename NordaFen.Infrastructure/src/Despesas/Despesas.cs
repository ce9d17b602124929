/*
 * Reads and changes a condominium's expenses through the EF Core context and reports every refused
 * request as PedidoInvalido. Each write first checks that a condominium is chosen. It then builds
 * or loads the Despesa, lets the domain apply the change, saves, and passes the result through
 * DescreverAsync. That method adds supplier and budget-line names with one query for each.
 * Argument and state errors thrown by the domain are caught and rethrown as PedidoInvalido, with
 * the framework's parameter suffix removed from the message.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Despesas;
using NordaFen.Contracts.Despesas;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Despesas;
using NordaFen.Domain.Orcamentos;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Despesas;

/// <summary>
/// As despesas do condomínio em que se está.
/// </summary>
public sealed class Despesas(NordaFenDbContext db, ICondominioAtual condominioAtual) : IDespesas
{
    /// <summary>
    /// Unlike the write methods, a missing condominium gives an empty list here rather than an
    /// error.
    /// </summary>
    public async Task<IReadOnlyList<DespesaRegistada>> DoAnoAsync(int ano, CancellationToken ct = default)
    {
        if (condominioAtual.Id == Guid.Empty)
        {
            return [];
        }

        // Paid expenses count in the year they were paid, and annulled ones in the year of their
        // own date. Unpaid, non-annulled ones show in their own year and in every later year, so
        // open debts carry forward. For example, an unpaid expense dated 2022 is listed for 2024,
        // and one dated 2023 but paid in 2024 is listed only for 2024. The ! assumes a paid
        // expense always has a payment date.
        var despesas = await db.Despesas.AsNoTracking()
            .Where(despesa => despesa.Paga
                ? despesa.DataDePagamento!.Value.Year == ano
                : despesa.Anulada
                    ? despesa.Data.Year == ano
                    : despesa.Data.Year <= ano)
            .ToListAsync(ct);

        // Sorting happens in memory after loading. Newest comes first, by payment date or, when
        // unpaid, by expense date, and ties are ordered by description.
        return await DescreverAsync(despesas
            .OrderByDescending(d => d.DataDePagamento ?? d.Data)
            .ThenBy(d => d.Descricao)
            .ToList(), ct);
    }

    public async Task<DespesaRegistada> LancarAsync(PedidoDeDespesa pedido, CancellationToken ct = default)
    {
        var condominioId = CondominioOuLevanta();

        // The budget line is checked against the year of the expense date, not the payment date.
        await GarantirQueARubricaServeAsync(pedido.RubricaId, pedido.Data.Year, ct);
        await GarantirQueOFornecedorServeAsync(pedido.FornecedorId, ct);

        // Only a work (Obra) gets an authorisation. A missing minute number becomes an empty
        // string, but a missing minute date is refused before the domain is called. Minute fields
        // on a non-work request are ignored.
        var autorizacao = pedido.Obra
            ? new AutorizacaoDeObra(pedido.NumeroDaActa ?? "",
                pedido.DataDaActa ?? throw new PedidoInvalido("Indique a data da acta que autorizou a obra."))
            : null;

        Despesa despesa;
        try
        {
            despesa = Despesa.Lancar(condominioId, pedido.Data, pedido.FornecedorId, pedido.Descricao, pedido.Valor,
                pedido.RubricaId, pedido.Documento, autorizacao);

            // A Despesa nasce não-paga — se o pedido já traz o pagamento, paga-se logo
            if (pedido.PagaEm is { } dataDoPagamento)
            {
                despesa.Pagar(dataDoPagamento, ContaDe(pedido.Conta));
            }
        }
        catch (ArgumentOutOfRangeException ex) when (ex.ParamName == "valor")
        {
            throw new PedidoInvalido("Uma despesa tem de ter valor positivo.");
        }
        catch (ArgumentException ex)
        {
            // .NET appends " (Parameter 'name')" to ArgumentException messages. Splitting on it
            // keeps only the readable text, so "Texto. (Parameter 'descricao')" becomes "Texto.".
            throw new PedidoInvalido(ex.Message.Split(" (Parameter")[0]);
        }

        db.Despesas.Add(despesa);
        await db.SaveChangesAsync(ct);

        // DescreverAsync takes a list, so the single new expense is wrapped and its one result
        // taken back.
        return (await DescreverAsync([despesa], ct))[0];
    }

    public async Task<DespesaRegistada> CorrigirAsync(Guid despesaId, PedidoDeDespesa pedido, CancellationToken ct = default)
    {
        CondominioOuLevanta();

        // This query is tracked, unlike the read queries, so the changes made below are written by
        // SaveChangesAsync.
        var despesa = await db.Despesas.SingleOrDefaultAsync(d => d.Id == despesaId, ct)
            ?? throw new PedidoInvalido("A despesa não existe neste condomínio.");

        // The budget line is checked again on each correction, against the year of the corrected
        // date.
        await GarantirQueARubricaServeAsync(pedido.RubricaId, pedido.Data.Year, ct);

        // O fornecedor só se confere quando se troca — uma despesa antiga pode ser de um fornecedor já desactivado
        if (pedido.FornecedorId != despesa.FornecedorId)
        {
            await GarantirQueOFornecedorServeAsync(pedido.FornecedorId, ct);
        }

        var autorizacao = pedido.Obra
            ? new AutorizacaoDeObra(pedido.NumeroDaActa ?? "",
                pedido.DataDaActa ?? throw new PedidoInvalido("Indique a data da acta que autorizou a obra."))
            : null;

        try
        {
            // A regra de corrigir uma paga é do Domain — a de acertar a Conta fica aqui
            if (despesa.Paga)
            {
                // The payment is undone first, so Corrigir works on an unpaid expense. It is paid
                // again only if the request carries PagaEm, so a correction without PagaEm leaves
                // the expense unpaid.
                despesa.DesfazerPagamento();
            }

            despesa.Corrigir(pedido.Data, pedido.FornecedorId, pedido.Descricao, pedido.Valor, pedido.RubricaId, pedido.Documento,
                autorizacao);

            if (pedido.PagaEm is { } dataDoPagamento)
            {
                despesa.Pagar(dataDoPagamento, ContaDe(pedido.Conta));
            }
        }
        catch (ArgumentOutOfRangeException ex) when (ex.ParamName == "valor")
        {
            throw new PedidoInvalido("Uma despesa tem de ter valor positivo.");
        }
        catch (ArgumentException ex)
        {
            throw new PedidoInvalido(ex.Message.Split(" (Parameter")[0]);
        }
        catch (InvalidOperationException ex)
        {
            // Domain refusals based on state, such as a closed year, keep their message unchanged.
            throw new PedidoInvalido(ex.Message);
        }

        // Saving is reached only when the whole undo–correct–pay sequence ran without an
        // exception.
        await db.SaveChangesAsync(ct);
        return (await DescreverAsync([despesa], ct))[0];
    }

    /// <summary>
    /// O pagamento — a despesa passa a sair do caixa e do banco.
    /// Um pedido inválido (ano já fechado, despesa já paga, conta que não existe) sai como
    /// <see cref="PedidoInvalido"/>.
    /// </summary>
    public Task<DespesaRegistada> PagarAsync(Guid despesaId, PedidoDePagamentoDeDespesa pedido, CancellationToken ct = default)
        => AlterarAsync(despesaId, despesa => despesa.Pagar(pedido.DataDePagamento, ContaDe(pedido.Conta)), ct);

    /// <summary>
    /// A conta por onde se paga; sem conta indicada, é a de depósitos à ordem.
    /// </summary>
    private static TipoDeConta ContaDe(string conta) => conta switch
    {
        null or "" or nameof(TipoDeConta.DepositosAOrdem) => TipoDeConta.DepositosAOrdem,
        nameof(TipoDeConta.Caixa) => TipoDeConta.Caixa,
        nameof(TipoDeConta.FundoComumDeReserva) => TipoDeConta.FundoComumDeReserva,
        _ => throw new PedidoInvalido($"Conta de pagamento desconhecida: '{conta}'.")
    };

    /// <summary>O desfazer de um pagamento errado.</summary>
    public Task<DespesaRegistada> DesfazerPagamentoAsync(Guid despesaId, CancellationToken ct = default)
        => AlterarAsync(despesaId, despesa => despesa.DesfazerPagamento(), ct);

    /// <summary>A anulação de uma despesa.</summary>
    public Task<DespesaRegistada> AnularAsync(Guid despesaId, CancellationToken ct = default)
        => AlterarAsync(despesaId, despesa => despesa.Anular(), ct);

    /// <summary>
    /// Um pedido inválido sai sempre como <see cref="PedidoInvalido"/>,
    /// também quando a recusa vem do Domínio.
    /// </summary>
    private async Task<DespesaRegistada> AlterarAsync(Guid despesaId, Action<Despesa> alteracao, CancellationToken ct)
    {
        // The returned id is discarded; only the check matters here.
        CondominioOuLevanta();

        var despesa = await db.Despesas.SingleOrDefaultAsync(d => d.Id == despesaId, ct)
            ?? throw new PedidoInvalido("A despesa não existe neste condomínio.");

        try
        {
            // The action changes the tracked entity, and SaveChangesAsync below persists whatever
            // it changed.
            alteracao(despesa);
        }
        catch (ArgumentException ex)
        {
            throw new PedidoInvalido(ex.Message.Split(" (Parameter")[0]);
        }
        catch (InvalidOperationException ex)
        {
            throw new PedidoInvalido(ex.Message);
        }

        await db.SaveChangesAsync(ct);
        return (await DescreverAsync([despesa], ct))[0];
    }

    private async Task GarantirQueARubricaServeAsync(Guid? rubricaId, int ano, CancellationToken ct)
    {
        // An expense without a budget line needs no check.
        if (rubricaId is not { } id)
        {
            return;
        }

        // Finds the budget whose lines include this id. SingleOrDefaultAsync throws if more than
        // one budget matches.
        var orcamento = await db.Orcamentos.AsNoTracking().Include(o => o.Rubricas)
            .SingleOrDefaultAsync(o => o.Rubricas.Any(r => r.Id == id), ct)
            ?? throw new PedidoInvalido("A rubrica não existe neste condomínio.");

        // For example, a line from the 2024 budget used on an expense dated in January 2025 is
        // refused.
        if (orcamento.Ano != ano)
        {
            throw new PedidoInvalido($"A rubrica é do orçamento de {orcamento.Ano} e a despesa é de {ano}.");
        }
    }

    private async Task GarantirQueOFornecedorServeAsync(Guid fornecedorId, CancellationToken ct)
    {
        // The supplier must exist and be Activo, otherwise the request is refused.
        var fornecedor = await db.Fornecedores.AsNoTracking()
            .SingleOrDefaultAsync(f => f.Id == fornecedorId, ct)
            ?? throw new PedidoInvalido("O fornecedor não existe neste condomínio.");

        if (!fornecedor.Activo)
        {
            throw new PedidoInvalido($"O fornecedor '{fornecedor.Nome}' está desactivado e não recebe despesas novas.");
        }
    }

    /// <summary>Os nomes dos fornecedores e das rubricas vêm cada um de uma consulta.</summary>
    private async Task<IReadOnlyList<DespesaRegistada>> DescreverAsync(IReadOnlyList<Despesa> despesas, CancellationToken ct)
    {
        // Duplicate ids are removed so a single query fetches every supplier name.
        var idsDeFornecedores = despesas.Select(d => d.FornecedorId).Distinct().ToList();
        var fornecedores =
            await db.Fornecedores.AsNoTracking()
                .Where(f => idsDeFornecedores.Contains(f.Id))
                .ToDictionaryAsync(f => f.Id, f => f.Nome, ct);

        var idsDeRubricas = despesas.Where(d => d.RubricaId is not null).Select(d => d.RubricaId!.Value).Distinct().ToList();
        // When no expense has a budget line, the query is skipped and an empty dictionary is used.
        var nomes = idsDeRubricas.Count == 0
            ? new Dictionary<Guid, string>()
            : await db.Set<RubricaDoOrcamento>().AsNoTracking()
                .Where(r => idsDeRubricas.Contains(r.Id))
                .ToDictionaryAsync(r => r.Id, r => r.Descricao, ct);

        // A supplier id missing from the dictionary shows as "(fornecedor apagado)". The
        // budget-line name is null when there is no line or it was not found. The account name
        // comes from Conta.NomeDe only when a payment account is set.
        return despesas.Select(d => new DespesaRegistada(
            d.Id,
            d.Data,
            d.FornecedorId,
            fornecedores.TryGetValue(d.FornecedorId, out var fornecedor) ? fornecedor : "(fornecedor apagado)",
            d.Descricao,
            d.Documento,
            d.Valor,
            d.RubricaId,
            d.RubricaId is { } rubricaId && nomes.TryGetValue(rubricaId, out var nome) ? nome : null,
            d.Paga,
            d.DataDePagamento,
            d.Anulada,
            d.ContaDePagamento is { } conta ? Conta.NomeDe(conta) : null,
            d.Obra,
            d.NumeroDaActa,
            d.DataDaActa)).ToList();
    }

    /// <summary>
    /// Guid.Empty means no condominium is chosen. Writes refuse in that case, while DoAnoAsync
    /// returns an empty list.
    /// </summary>
    private Guid CondominioOuLevanta()
        => condominioAtual.Id == Guid.Empty
            ? throw new PedidoInvalido("Não há condomínio escolhido.")
            : condominioAtual.Id;
}
