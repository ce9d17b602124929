/*
 * Manages a condominium's owners and their holdings of fractions, on top of an EF Core context and
 * the currently chosen condominium. Write operations follow one order. First the chosen
 * condominium is checked, and NIF and IBAN are parsed and checked for uniqueness. Then an entity
 * is loaded, either an owner or the condominium with its fractions and holdings, and the domain
 * method runs through Traducao.Traduzir. Finally SaveChangesAsync commits everything at once.
 * Results are always re-read from the database afterwards: DescreverAsync returns owners with
 * their current fractions and portal state, and HistoricoAsync returns one fraction's holdings
 * ordered by start date.
 */
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.Condominos;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.Condominos;
using NordaFen.Contracts.Portal;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Condominos;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Condominos;

/// <summary>Os condóminos e a titularidade de cada fracção.</summary>
public sealed class Condominos : ICondominos
{
    private readonly NordaFenDbContext _db;
    /// <summary>
    /// Guid.Empty in this Id means no condominium is chosen. CondominioOuLevanta turns that into a
    /// PedidoInvalido.
    /// </summary>
    private readonly ICondominioAtual _condominioAtual;

    public Condominos(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    public async Task<IReadOnlyList<CondominoRegistado>> DoCondominioAsync(CancellationToken ct = default)
    {
        // Listing is the one operation that answers an empty result instead of throwing when no
        // condominium is chosen.
        if (_condominioAtual.Id == Guid.Empty)
        {
            return Array.Empty<CondominoRegistado>();
        }
        var condominos = await _db.Condominos.AsNoTracking().OrderBy(c => c.Nome).ToListAsync(ct);
        return await DescreverAsync(condominos, ct);
    }

    public async Task<CondominoRegistado> RegistarAsync(PedidoDeRegistoDeCondomino pedido, CancellationToken ct = default)
    {
        var condominioId = CondominioOuLevanta();
        // Parsing comes before any query, so a malformed NIF or IBAN is reported as such before
        // the uniqueness lookup runs.
        var (nif, iban) = NifEIbanOuLevanta(pedido.Dados);
        await GarantirQueONifEstaLivreAsync(nif, ct);

        var condomino = Traducao.Traduzir(() =>
            Condomino.Registar(condominioId, pedido.Dados.Nome, pedido.Dados.Contacto, pedido.Dados.Email, nif, iban));
        // The new owner is only added here. The optional holding below goes into the same
        // SaveChangesAsync, so the owner and the holding are committed together or not at all.
        _db.Condominos.Add(condomino);

        if (pedido.FracaoId is { } fracaoId)
        {
            var condominio = await ComTitularidadesAsync(ct);
            // The start date falls back in order: the request's Desde, then the condominium's
            // DataDeArranque, and if both are null the request is rejected.
            var desde = pedido.Desde ?? condominio.DataDeArranque
                ?? throw new PedidoInvalido("Indique desde quando é titular da fracção.");
            _db.Add(Traducao.Traduzir(() => condominio.AtribuirTitular(fracaoId, condomino, desde)));
        }

        await _db.SaveChangesAsync(ct);
        // This must run after SaveChangesAsync, because DescreverAsync reads holdings from the
        // database with a no-tracking query. Before saving, the new holding would not appear.
        return (await DescreverAsync(new[] { condomino }, ct)).Single();
    }

    public async Task<CondominoRegistado> AlterarAsync(Guid condominoId, PedidoDeCondomino pedido, CancellationToken ct = default)
    {
        var condomino = await OuLevantaAsync(condominoId, ct);
        var (nif, iban) = NifEIbanOuLevanta(pedido);
        // Passing excepto lets an owner keep their own NIF. Only another owner holding the same
        // NIF is a conflict.
        await GarantirQueONifEstaLivreAsync(nif, ct, excepto: condominoId);
        Traducao.Traduzir(() => condomino.Alterar(pedido.Nome, pedido.Contacto, pedido.Email, nif, iban));
        await _db.SaveChangesAsync(ct);
        return (await DescreverAsync(new[] { condomino }, ct)).Single();
    }

    public async Task RemoverAsync(Guid condominoId, CancellationToken ct = default)
    {
        var condomino = await OuLevantaAsync(condominoId, ct);
        // Any holding counts, open or closed, so an owner who ever held a fraction stays in the
        // history and cannot be removed.
        if (await _db.Titularidades.AnyAsync(t => t.CondominoId == condominoId, ct))
        {
            throw new PedidoInvalido(
                $"{condomino.Nome} já foi titular de uma fracção e fica no histórico. Não pode ser removido.");
        }

        _db.Condominos.Remove(condomino);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<TitularidadeDaFracao>> TitularidadesAsync(Guid fracaoId, CancellationToken ct = default)
    {
        // Called only to throw when no condominium is chosen. The Guid it returns is not needed
        // here.
        CondominioOuLevanta();
        var existe = await _db.Fracoes.AnyAsync(f => f.Id == fracaoId, ct);
        if (!existe)
        {
            throw new PedidoInvalido("A fracção não existe neste condomínio.");
        }
        return await HistoricoAsync(fracaoId, ct);
    }

    public async Task<IReadOnlyList<TitularidadeDaFracao>> MudarDeTitularAsync(
        Guid fracaoId, PedidoDeTitular pedido, CancellationToken ct = default)
    {
        // The condominium is loaded with every fraction and holding tracked. The domain method can
        // then close the previous holding and open a new one, and SaveChangesAsync persists both.
        var condominio = await ComTitularidadesAsync(ct);
        var condomino = await _db.Condominos.SingleOrDefaultAsync(c => c.Id == pedido.CondominoId, ct)
            ?? throw new PedidoInvalido("O condómino não existe neste condomínio.");

        _db.Add(Traducao.Traduzir(() => condominio.AtribuirTitular(fracaoId, condomino, pedido.Desde)));
        await _db.SaveChangesAsync(ct);
        return await HistoricoAsync(fracaoId, ct);
    }

    public async Task<IReadOnlyList<TitularidadeDaFracao>> CorrigirEntradaAsync(
        Guid fracaoId, Guid titularidadeId, PedidoDeCorrecaoDeEntrada pedido, CancellationToken ct = default)
    {
        var condominio = await ComTitularidadesAsync(ct);
        Traducao.Traduzir(() => condominio.CorrigirEntradaDeTitular(fracaoId, titularidadeId, pedido.Desde));
        await _db.SaveChangesAsync(ct);
        return await HistoricoAsync(fracaoId, ct);
    }

    public async Task<IReadOnlyList<TitularidadeDaFracao>> DesfazerUltimaMudancaAsync(
        Guid fracaoId, CancellationToken ct = default)
    {
        var condominio = await ComTitularidadesAsync(ct);
        Traducao.Traduzir(() => condominio.DesfazerUltimaMudancaDeTitular(fracaoId));
        await _db.SaveChangesAsync(ct);
        return await HistoricoAsync(fracaoId, ct);
    }

    /// <summary>
    /// Holdings of one fraction, oldest first. The inner join with owners drops any holding whose
    /// owner row is not found.
    /// </summary>
    private Task<List<TitularidadeDaFracao>> HistoricoAsync(Guid fracaoId, CancellationToken ct) =>
        _db.Titularidades.AsNoTracking()
            .Where(t => t.FracaoId == fracaoId)
            .OrderBy(t => t.Desde)
            .Join(_db.Condominos, t => t.CondominoId, c => c.Id,
                  (t, c) => new TitularidadeDaFracao(t.Id, t.CondominoId, c.Nome, t.Desde, t.Ate))
            .ToListAsync(ct);

    /// <summary>Os condóminos, descrevendo os títulos de cada um.</summary>
    private async Task<IReadOnlyList<CondominoRegistado>> DescreverAsync(
        IReadOnlyList<Condomino> condominos, CancellationToken ct)
    {
        var ids = condominos.Select(c => c.Id).ToList();
        // ids.Contains is sent to the database as a set test, so one query fetches the holdings of
        // all the given owners together with each fraction's designation.
        var titularidades = await _db.Titularidades.AsNoTracking()
            .Where(t => ids.Contains(t.CondominoId))
            .Join(_db.Fracoes, t => t.FracaoId, f => f.Id,
                  (t, f) => new { t.Id, t.CondominoId, t.FracaoId, t.Desde, t.Ate, f.Designacao })
            .ToListAsync(ct);

        var condominioId = CondominioOuLevanta();
        // Portal state per owner, from access rows in this condominium that are linked to an
        // owner. A user with a password hash is "Activo", otherwise "Convidado". ToDictionary
        // needs at most one such row per owner, since it rejects duplicate keys.
        var noPortal = (await _db.Acessos.AsNoTracking()
                .Where(a => a.CondominioId == condominioId && a.CondominoId != null && ids.Contains(a.CondominoId.Value))
                .Join(_db.Users, a => a.UtilizadorId, u => u.Id,
                      (a, u) => new { CondominoId = a.CondominoId.Value, a.ConvidadoEm, TemSenha = u.PasswordHash != null })
                .ToListAsync(ct))
            .ToDictionary(a => a.CondominoId,
                          a => new EstadoNoPortal(a.TemSenha ? "Activo" : "Convidado", a.ConvidadoEm));

        return condominos.Select(c =>
        {
            // titularidadesDoCondomino holds every holding of the owner. titularidadesEmCurso keeps
            // only those still open (Ate null), sorted by designation with ordinal comparison.
            var titularidadesDoCondomino = titularidades.Where(t => t.CondominoId == c.Id).ToList();
            // Example: an owner whose holding of "B" is closed and whose holdings of "C" and "A"
            // are open gets current holdings [A, C], because they are sorted by designation with
            // ordinal comparison.
            var titularidadesEmCurso = titularidadesDoCondomino
                .Where(t => t.Ate is null)
                .OrderBy(t => t.Designacao, StringComparer.Ordinal)
                .Select(t => new TitularidadeDoCondomino(t.Id, t.FracaoId, t.Designacao, t.Desde))
                .ToList();
            // For that owner, the flags are "has a current fraction" true, fractions ["A","C"],
            // and "ever held" true. The last flag also counts closed holdings, so it stays true
            // after every holding has ended. An owner with no portal access gets the default of
            // EstadoNoPortal.
            return new CondominoRegistado(
                c.Id, c.Nome, c.Contacto, c.Email,
                c.Nif?.Valor, c.Iban?.Valor,
                titularidadesEmCurso.Count > 0,
                titularidadesEmCurso.Select(t => t.Fracao).ToList(),
                titularidadesDoCondomino.Count > 0,
                titularidadesEmCurso,
                noPortal.GetValueOrDefault(c.Id));
        }).ToList();
    }

    private async Task<Condominio> ComTitularidadesAsync(CancellationToken ct)
    {
        var condominioId = CondominioOuLevanta();
        // Tracked (no AsNoTracking), so changes made by the domain methods are seen by
        // SaveChangesAsync.
        return await _db.Condominios
                   .Include(c => c.Fracoes).ThenInclude(f => f.Titularidades)
                   .SingleOrDefaultAsync(c => c.Id == condominioId, ct)
               ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");
    }

    private async Task<Condomino> OuLevantaAsync(Guid condominoId, CancellationToken ct)
    {
        CondominioOuLevanta();
        return await _db.Condominos.SingleOrDefaultAsync(c => c.Id == condominoId, ct)
               ?? throw new PedidoInvalido("O condómino não existe neste condomínio.");
    }

    /// <summary>Garante que o NIF não está já registado noutro condómino.</summary>
    private async Task GarantirQueONifEstaLivreAsync(Nif? nif, CancellationToken ct, Guid? excepto = null)
    {
        // A request without a NIF skips the check, so any number of owners may have no NIF.
        if (nif is not { } valor)
        {
            return;
        }
        var dono = await _db.Condominos.AsNoTracking()
            .Where(c => c.Nif == valor && (excepto == null || c.Id != excepto))
            .Select(c => c.Nome)
            .FirstOrDefaultAsync(ct);
        if (dono is not null)
        {
            throw new PedidoInvalido($"O NIF {valor} já está registado, em nome de {dono}.");
        }
    }

    /// <summary>O NIF e o IBAN que vêm do pedido, lidos antes de tocar na
    /// base dados: um valor errado diz o que está errado, não é um erro de
    /// base de dados.</summary>
    private static (Nif? Nif, Iban? Iban) NifEIbanOuLevanta(PedidoDeCondomino pedido)
    {
        Nif? nif = null;
        // Null, empty or whitespace-only input means "no value" rather than an invalid one.
        if (!string.IsNullOrWhiteSpace(pedido.Nif))
        {
            if (!Nif.TentarCriar(pedido.Nif, out var valor))
            {
                throw new PedidoInvalido($"'{pedido.Nif}' não é um NIF válido.");
            }
            nif = valor;
        }
        Iban? iban = null;
        if (!string.IsNullOrWhiteSpace(pedido.Iban))
        {
            if (!Iban.TentarCriar(pedido.Iban, out var valor))
            {
                throw new PedidoInvalido($"'{pedido.Iban}' não é um IBAN válido.");
            }
            iban = valor;
        }
        return (nif, iban);
    }

    /// <summary>
    /// Used by the write and lookup paths to require a chosen condominium, throwing PedidoInvalido
    /// otherwise.
    /// </summary>
    private Guid CondominioOuLevanta() =>
        _condominioAtual.Id == Guid.Empty
            ? throw new PedidoInvalido("Não há condomínio escolhido.")
            : _condominioAtual.Id;
}
