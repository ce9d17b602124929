/*
 * Lists, registers, edits, deactivates and reactivates the suppliers of the chosen condominium,
 * working through the shared NordaFenDbContext. Registering and editing first validate the input:
 * a condominium must be chosen, the name must not be blank and any NIF given must be valid. They
 * then check that no other supplier has the same name before saving. Every method that changes a
 * supplier ends by passing it to DescreverAsync. That method builds FornecedorRegistado records
 * with the count and total of each supplier's non-cancelled expenses. An empty condominium id
 * makes listing return nothing and makes every write throw PedidoInvalido.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Comum;
using NordaFen.Application.Despesas;
using NordaFen.Contracts.Despesas;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Despesas;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Despesas;

/// <summary>Os fornecedores do condomínio escolhido, com o que cada um vendeu.</summary>
public sealed class Fornecedores : IFornecedores
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public Fornecedores(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    public async Task<IReadOnlyList<FornecedorRegistado>> DoCondominioAsync(CancellationToken ct = default)
    {
        // por escolher um condomínio, não há fornecedores de todo.
        if (_condominioAtual.Id == Guid.Empty)
            return [];

        // Read without tracking because these entities are only described, never saved.
        var fornecedores = await _db.Fornecedores.AsNoTracking()
            .OrderBy(f => f.Nome)
            .ToListAsync(ct);

        return await DescreverAsync(fornecedores, ct);
    }

    public async Task<FornecedorRegistado> RegistarAsync(PedidoDeFornecedor pedido, CancellationToken ct = default)
    {
        // Validation runs in this order before any database call, so a missing condominium is
        // reported ahead of a bad NIF or a blank name.
        var condominioId = CondominioOuLevanta();
        var nif = NifOuLevanta(pedido.Nif);
        var nome = NomeOuLevanta(pedido.Nome);

        // Compares against the trimmed name, so a duplicate surfaces as PedidoInvalido rather than
        // reaching SaveChangesAsync.
        await GarantirQueONomeEstaLivreAsync(nome, ct);

        var fornecedor = Fornecedor.Registar(condominioId, nome, nif, pedido.Email, pedido.Telefone);
        _db.Fornecedores.Add(fornecedor);
        await _db.SaveChangesAsync(ct);

        // Reuses the batch description with a one-element list and takes its single entry.
        return (await DescreverAsync([fornecedor], ct))[0];
    }

    /// <summary>Corrigir os dados de um fornecedor. O nome continua único.</summary>
    public async Task<FornecedorRegistado> AlterarAsync(Guid fornecedorId, PedidoDeFornecedor pedido, CancellationToken ct = default)
    {
        var fornecedor = await OuLevantaAsync(fornecedorId, ct);
        var nif = NifOuLevanta(pedido.Nif);
        var nome = NomeOuLevanta(pedido.Nome);

        // Excluding this supplier's own id lets an edit keep its current name without counting as
        // a clash.
        await GarantirQueONomeEstaLivreAsync(nome, ct, excepto: fornecedorId);

        // The entity came from a tracked query, so SaveChangesAsync writes whatever Alterar
        // changed.
        fornecedor.Alterar(nome, nif, pedido.Email, pedido.Telefone);
        await _db.SaveChangesAsync(ct);

        return (await DescreverAsync([fornecedor], ct))[0];
    }

    public Task<FornecedorRegistado> DesactivarAsync(Guid fornecedorId, CancellationToken ct = default)
        => AlterarEstadoAsync(fornecedorId, f => f.Desactivar(), ct);

    public Task<FornecedorRegistado> ReactivarAsync(Guid fornecedorId, CancellationToken ct = default)
        => AlterarEstadoAsync(fornecedorId, f => f.Reactivar(), ct);

    private async Task<FornecedorRegistado> AlterarEstadoAsync(Guid fornecedorId, Action<Fornecedor> alteracao, CancellationToken ct)
    {
        var fornecedor = await OuLevantaAsync(fornecedorId, ct);
        // The action mutates the tracked entity in place, and the following save persists it.
        alteracao(fornecedor);
        await _db.SaveChangesAsync(ct);

        return (await DescreverAsync([fornecedor], ct))[0];
    }

    /// <summary>O fornecedor do condomínio escolhido — noutro condomínio conta como inexistente.</summary>
    private async Task<Fornecedor> OuLevantaAsync(Guid fornecedorId, CancellationToken ct)
    {
        // Called only for its throw; the returned id is not needed here.
        CondominioOuLevanta();

        return await _db.Fornecedores
            .SingleOrDefaultAsync(f => f.Id == fornecedorId, ct)
            ?? throw new PedidoInvalido("O fornecedor não existe neste condomínio.");
    }

    private async Task GarantirQueONomeEstaLivreAsync(string nome, CancellationToken ct, Guid? excepto = null)
    {
        var ocupado = await _db.Fornecedores.AsNoTracking()
            .AnyAsync(f => f.Nome == nome && (excepto == null || f.Id != excepto), ct);

        if (ocupado)
            throw new PedidoInvalido($"Já existe um fornecedor chamado '{nome}'.");
    }

    private static string NomeOuLevanta(string nome)
        => string.IsNullOrWhiteSpace(nome)
            ? throw new PedidoInvalido("O fornecedor tem de ter nome.")
            : nome.Trim();

    /// <summary>O NIF é opcional, mas quando chega tem de ser válido.</summary>
    private static Nif? NifOuLevanta(string? valor)
    {
        // An empty or whitespace-only NIF means no NIF, returning null instead of failing.
        if (string.IsNullOrWhiteSpace(valor))
            return null;

        return Nif.TentarCriar(valor, out var nif)
            ? nif
            : throw new PedidoInvalido($"'{valor}' não é um NIF válido.");
    }

    // Uma só consulta de agregação, para não trazer as despesas todas só para as contar.
    private async Task<IReadOnlyList<FornecedorRegistado>> DescreverAsync(
        IReadOnlyList<Fornecedor> fornecedores,
        CancellationToken ct)
    {
        var ids = fornecedores.Select(f => f.Id).ToList();

        var totais = await _db.Despesas.AsNoTracking()
            .Where(d => ids.Contains(d.FornecedorId) && !d.Anulada)
            .GroupBy(d => d.FornecedorId)
            .Select(g => new { FornecedorId = g.Key, Quantas = g.Count(), Total = g.Sum(d => d.Valor) })
            .ToDictionaryAsync(x => x.FornecedorId, ct);

        return fornecedores.Select(f =>
        {
            // A supplier with no matching expenses has no entry, so total stays null and both
            // figures fall back to 0. With expenses of 100 and 50 where the 50 is cancelled, the
            // result is 1 and 100.
            totais.TryGetValue(f.Id, out var total);
            return new FornecedorRegistado(
                f.Id, f.Nome, f.Nif?.Valor, f.Email, f.Telefone, f.Activo,
                total?.Quantas ?? 0, total?.Total ?? 0);
        }).ToList();
    }

    /// <summary>
    /// Guid.Empty stands for no chosen condominium.
    /// </summary>
    private Guid CondominioOuLevanta() => _condominioAtual.Id == Guid.Empty
        ? throw new PedidoInvalido("Não há condomínio escolhido.")
        : _condominioAtual.Id;
}
