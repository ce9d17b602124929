/*
 * Maps budget entities (Orcamento) and their Rubricas to contract DTOs and saves changes through
 * the EF Core context. Each public method first checks _condominioAtual.Id. Reads return an empty
 * result when it is Guid.Empty, and writes throw PedidoInvalido. Writes load a tracked Orcamento
 * with CarregarAsync, run the domain operation inside Executar, call SaveChangesAsync and return
 * the Detalhar projection. A duplicate year on creation is reported as PedidoEmConflito.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Orcamentos;
using NordaFen.Contracts.Orcamentos;
using NordaFen.Domain.Orcamentos;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Orcamentos;

public sealed class Orcamentos : IOrcamentos
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public Orcamentos(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    public async Task<IReadOnlyList<OrcamentoResumido>> ListarAsync(CancellationToken ct = default)
    {
        // With no condominio chosen, reads return an empty list or null instead of throwing as
        // writes do.
        if (_condominioAtual.Id == Guid.Empty)
        {
            return Array.Empty<OrcamentoResumido>();
        }

        // Read-only and only projected, so nothing is tracked; budgets come newest year first.
        var orcamentos = await _db.Orcamentos
            .AsNoTracking()
            .Include(o => o.Rubricas)
            .OrderByDescending(o => o.Ano)
            .ToListAsync(ct);

        return orcamentos.Select(Resumir).ToList();
    }

    public async Task<OrcamentoDetalhado?> DoAnoAsync(int ano, CancellationToken ct = default)
    {
        if (_condominioAtual.Id == Guid.Empty)
        {
            return null;
        }

        // SingleOrDefaultAsync throws if more than one budget in the query's scope has this year.
        var orcamento = await _db.Orcamentos
            .AsNoTracking()
            .Include(o => o.Rubricas)
            .SingleOrDefaultAsync(o => o.Ano == ano, ct);

        return orcamento is null ? null : Detalhar(orcamento);
    }

    public async Task<OrcamentoDetalhado> CriarAsync(int ano, CancellationToken ct = default)
    {
        var condominioId = CondominioOuLevanta();

        Orcamento orcamento;
        try
        {
            orcamento = new Orcamento(condominioId, ano);
        }
        catch (ArgumentOutOfRangeException erro)
        {
            // ArgumentException messages end with " (Parameter 'name')". Splitting on that text
            // keeps only the first part, so "X (Parameter 'ano')" becomes "X".
            throw new PedidoInvalido(erro.Message.Split(" (Parameter", StringSplitOptions.None)[0]);
        }

        _db.Orcamentos.Add(orcamento);

        try
        {
            await _db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException erro) when (ChocaComOIndiceUnico(erro))
        {
            throw new PedidoEmConflito($"Já existe um orçamento para {ano}.");
        }

        return Detalhar(orcamento);
    }

    public async Task<OrcamentoDetalhado> AcrescentarRubricaAsync(int ano, PedidoDeRubrica pedido, CancellationToken ct = default)
    {
        var orcamento = await CarregarAsync(ano, ct);
        // The null! placeholder is set inside the lambda. Executar runs it at once, so rubrica is
        // assigned before Add, or Executar has already thrown.
        RubricaDoOrcamento rubrica = null!;
        Executar(() => rubrica = orcamento.AcrescentarRubrica(pedido.Descricao, pedido.ValorAnual));

        // Registers the new rubrica with the context as added so SaveChangesAsync inserts it.
        _db.Add(rubrica);
        await _db.SaveChangesAsync(ct);

        return Detalhar(orcamento);
    }

    public async Task<OrcamentoDetalhado> RemoverRubricaAsync(int ano, Guid rubricaId, CancellationToken ct = default)
    {
        var orcamento = await CarregarAsync(ano, ct);
        Executar(() => orcamento.RemoverRubrica(rubricaId));

        await _db.SaveChangesAsync(ct);

        return Detalhar(orcamento);
    }

    public async Task<OrcamentoDetalhado> AprovarAsync(int ano, PedidoDeAprovacao pedido, CancellationToken ct = default)
    {
        var orcamento = await CarregarAsync(ano, ct);
        // Checked here so an already approved budget gives PedidoEmConflito rather than whatever
        // Aprovar would raise.
        if (orcamento.Aprovado)
        {
            throw new PedidoEmConflito($"O orçamento de {ano} já está aprovado.");
        }

        Executar(() => orcamento.Aprovar(pedido.DataDaAssembleia));

        await _db.SaveChangesAsync(ct);

        return Detalhar(orcamento);
    }

    /// <summary>
    /// Tracks the entity so changes made by the domain methods are saved. A missing year is
    /// reported as PedidoInvalido.
    /// </summary>
    private async Task<Orcamento> CarregarAsync(int ano, CancellationToken ct)
    {
        // Called only for its check; the returned id is not needed here.
        CondominioOuLevanta();

        return await _db.Orcamentos
            .Include(o => o.Rubricas)
            .SingleOrDefaultAsync(o => o.Ano == ano, ct)
            ?? throw new PedidoInvalido($"Não há orçamento para {ano} neste condomínio.");
    }

    private Guid CondominioOuLevanta()
    {
        if (_condominioAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        return _condominioAtual.Id;
    }

    /// <summary>
    /// ArgumentOutOfRangeException derives from ArgumentException, so its catch must come first to
    /// be reached. InvalidOperationException keeps its whole message, and any other exception
    /// propagates.
    /// </summary>
    private static void Executar(Action accao)
    {
        try
        {
            accao();
        }
        catch (ArgumentOutOfRangeException erro)
        {
            throw new PedidoInvalido(erro.Message.Split(" (Parameter", StringSplitOptions.None)[0]);
        }
        catch (ArgumentException erro)
        {
            throw new PedidoInvalido(erro.Message.Split(" (Parameter", StringSplitOptions.None)[0]);
        }
        catch (InvalidOperationException erro)
        {
            throw new PedidoInvalido(erro.Message);
        }
    }

    private static OrcamentoResumido Resumir(Orcamento orcamento) => new(
        orcamento.Id,
        orcamento.Ano,
        orcamento.Estado.ToString(),
        orcamento.Aprovado,
        orcamento.TotalAnual);

    private static OrcamentoDetalhado Detalhar(Orcamento orcamento) => new(
        orcamento.Id,
        orcamento.Ano,
        orcamento.Estado.ToString(),
        orcamento.Aprovado,
        orcamento.DataDeAprovacao,
        orcamento.TotalAnual,
        orcamento.TotalAnual > 0 ? orcamento.ValoresMensais() : Array.Empty<decimal>(),
        orcamento.Rubricas
            .OrderBy(r => r.Descricao, StringComparer.CurrentCulture)
            .Select(r => new RubricaDoOrcamentoDto(r.Id, r.Descricao, r.ValorAnual))
            .ToList());

    /// <summary>
    /// Delegates the unique-index check to ErrosDaBase.
    /// </summary>
    private static bool ChocaComOIndiceUnico(DbUpdateException erro) => Infrastructure.Data.ErrosDaBase.ChocaComOIndiceUnico(erro);
}
