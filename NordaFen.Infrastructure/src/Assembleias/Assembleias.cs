/*
 * Runs the assemblies of the currently chosen condominium on top of the EF Core context, covering
 * listing, detail, minutes and every change. Reads load the assembly through Consulta without
 * tracking and turn it into contracts with Detalhar. Each change goes through AlterarAsync: it
 * checks a condominium is chosen, loads the tracked aggregate, runs the domain operation inside
 * Executar, adds any entity that operation returns, saves, and maps the result. Text from requests
 * becomes enums through Interpretar, and domain argument or state errors come back as
 * PedidoInvalido.
 */
using NordaFen.Application.Assembleias;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.Assembleias;
using NordaFen.Domain.Assembleias;
using NordaFen.Domain.Condominios;
using NordaFen.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace NordaFen.Infrastructure.Assembleias;

/// <summary>Assembleias de condóminos — convocar, registar presenças e deliberar.</summary>
public sealed class Assembleias : IAssembleias, IConsultaDeActas
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public Assembleias(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    public async Task<IReadOnlyList<AssembleiaResumida>> ListarAsync(CancellationToken ct = default)
    {
        // With no condominium chosen, reads return an empty list instead of throwing, unlike the
        // change methods.
        if (_condominioAtual.Id == Guid.Empty) return [];

        // Newest first: by date, then by time within the same date.
        var assembleias = await Consulta().AsNoTracking()
            .OrderByDescending(a => a.Data).ThenByDescending(a => a.Hora)
            .ToListAsync(ct);

        return assembleias.Select(a => new AssembleiaResumida(
            a.Id, a.Tipo.ToString(), a.Data, a.Hora, a.Local, a.Estado.ToString(),
            a.Pontos.Count, a.PermilagemPresente)).ToList();
    }

    public async Task<AssembleiaDetalhada?> PorIdAsync(Guid assembleiaId, CancellationToken ct = default)
    {
        if (_condominioAtual.Id == Guid.Empty) return null;

        // SingleOrDefaultAsync throws if more than one row matches the id.
        var assembleia = await Consulta().AsNoTracking()
            .SingleOrDefaultAsync(a => a.Id == assembleiaId, ct);

        return assembleia is null ? null : Detalhar(assembleia);
    }

    public async Task<AssembleiaDetalhada> ConvocarAsync(PedidoDeConvocatoria pedido, CancellationToken ct = default)
    {
        var condominioId = CondominioOuLevanta();
        // The type is parsed before any query, so an unknown value fails without touching the
        // database.
        var tipo = Interpretar<TipoDeAssembleia>(pedido.Tipo, "tipo de assembleia");

        var condominio = await _db.Condominios.SingleOrDefaultAsync(c => c.Id == condominioId, ct)
                         ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");

        // The domain factory runs inside Executar, so its validation errors come back as
        // PedidoInvalido and nothing is added or saved.
        var assembleia = Executar(() => Assembleia.Convocar(
            condominio, tipo, pedido.Data, pedido.Hora, pedido.Local, pedido.DataDaConvocatoria));

        _db.Assembleias.Add(assembleia);
        await _db.SaveChangesAsync(ct);
        // Mapped from the in-memory instance just saved, not reloaded.
        return Detalhar(assembleia);
    }

    public Task<AssembleiaDetalhada> AcrescentarPontoAsync(
        Guid assembleiaId, PedidoDePonto pedido, CancellationToken ct = default)
        => AlterarAsync(assembleiaId, a => a.AcrescentarPonto(
            pedido.Assunto, Interpretar<TipoDeMaioria>(pedido.MaioriaExigida, "tipo de maioria")), ct);

    public async Task<AssembleiaDetalhada> RegistarPresencaAsync(
        Guid assembleiaId, PedidoDePresenca pedido, CancellationToken ct = default)
    {
        CondominioOuLevanta();
        // The fraction is looked up by id alone, before the assembly is loaded; RegistarPresenca
        // receives the loaded entity.
        var fracao = await _db.Fracoes.SingleOrDefaultAsync(f => f.Id == pedido.FracaoId, ct)
                     ?? throw new PedidoInvalido("A fracção não existe neste condomínio.");

        return await AlterarAsync(assembleiaId, a => a.RegistarPresenca(fracao, pedido.PorProcuracao), ct);
    }

    public Task<AssembleiaDetalhada> RetirarPresencaAsync(
        Guid assembleiaId, Guid fracaoId, CancellationToken ct = default)
        => AlterarAsync(assembleiaId, a => { a.RetirarPresenca(fracaoId); return null; }, ct);

    public Task<AssembleiaDetalhada> RealizarAsync(
        Guid assembleiaId, PedidoDeRealizacao pedido, CancellationToken ct = default)
        => AlterarAsync(assembleiaId,
            a => { a.Realizar(Interpretar<Convocacao>(pedido.Convocacao, "convocação")); return null; }, ct);

    public Task<AssembleiaDetalhada> DeliberarAsync(
        Guid assembleiaId, PedidoDeDeliberacao pedido, CancellationToken ct = default)
        => AlterarAsync(assembleiaId, a => a.Deliberar(pedido.PontoId, pedido.Texto), ct);

    public Task<AssembleiaDetalhada> VotarAsync(
        Guid assembleiaId, Guid deliberacaoId, PedidoDeVoto pedido, CancellationToken ct = default)
        => AlterarAsync(assembleiaId, a => a.Votar(
            deliberacaoId, pedido.FracaoId, Interpretar<SentidoDoVoto>(pedido.Sentido, "sentido do voto")), ct);

    public Task<AssembleiaDetalhada> AnularAsync(Guid assembleiaId, CancellationToken ct = default)
        => AlterarAsync(assembleiaId, a => { a.Anular(); return null; }, ct);

    public async Task<ActaDaAssembleia?> DaAssembleiaAsync(Guid assembleiaId, CancellationToken ct = default)
    {
        var condominioId = _condominioAtual.Id;
        // Returns null rather than throwing when no condominium is chosen.
        if (condominioId == Guid.Empty) return null;

        var assembleia = await Consulta().AsNoTracking()
            .SingleOrDefaultAsync(a => a.Id == assembleiaId, ct);

        // Só uma assembleia realizada tem acta — e a acta é dos votos que teve.
        if (assembleia is null || !assembleia.Realizada) return null;

        // A condominium that no longer exists also yields no minutes; the tax number is optional
        // and passes through as null.
        var condominio = await _db.Condominios.AsNoTracking()
            .SingleOrDefaultAsync(c => c.Id == condominioId, ct);

        return condominio is null
            ? null
            : new ActaDaAssembleia(
                condominio.Nome, condominio.Morada, condominio.Nif?.Valor, Detalhar(assembleia));
    }

    /// <summary>
    /// Loads every collection Detalhar and TemQuorum read, including the votes of each
    /// deliberation; a query without these includes would see those collections unloaded.
    /// </summary>
    private IQueryable<Assembleia> Consulta() => _db.Assembleias
        .Include(a => a.Pontos)
        .Include(a => a.Presencas)
        .Include(a => a.Deliberacoes).ThenInclude(d => d.Votos);

    /// <summary>
    /// The callback returns a newly created child entity or null. The load is tracked, so changes
    /// to existing entities are saved by SaveChangesAsync, while a returned new one is added
    /// explicitly.
    /// </summary>
    private async Task<AssembleiaDetalhada> AlterarAsync(
        Guid assembleiaId, Func<Assembleia, object?> alteracao, CancellationToken ct)
    {
        CondominioOuLevanta();

        var assembleia = await Consulta().SingleOrDefaultAsync(a => a.Id == assembleiaId, ct)
                         ?? throw new PedidoInvalido("A assembleia não existe neste condomínio.");

        var nova = Executar(() => alteracao(assembleia));
        if (nova is not null) _db.Add(nova);

        await _db.SaveChangesAsync(ct);
        return Detalhar(assembleia);
    }

    /// <summary>
    /// Translates domain failures into PedidoInvalido; any other exception passes through
    /// unchanged.
    /// </summary>
    private static T Executar<T>(Func<T> accao)
    {
        try
        {
            return accao();
        }
        catch (ArgumentException excepcao)
        {
            // As frases do domínio levam o nome do parâmetro a seguir ("(Parameter '…')").
            throw new PedidoInvalido(excepcao.Message.Split(" (Parameter")[0]);
        }
        catch (InvalidOperationException excepcao)
        {
            // Invalid state, such as voting in an assembly in the wrong state, keeps its message
            // intact.
            throw new PedidoInvalido(excepcao.Message);
        }
    }

    private static T Interpretar<T>(string valor, string oQue) where T : struct, Enum
    {
        // Matching ignores case, so "primeira" and "Primeira" give the same value.
        if (!Enum.TryParse<T>(valor, ignoreCase: true, out var interpretado))
        {
            // The message lists every name of the enum, so the caller sees which values are
            // accepted.
            throw new PedidoInvalido(
                $"'{valor}' não é um {oQue} conhecido. Esperado um de {string.Join(", ", Enum.GetNames<T>())}.");
        }

        return interpretado;
    }

    /// <summary>
    /// Gives the chosen condominium's id or fails the request; change methods call it before any
    /// query.
    /// </summary>
    private Guid CondominioOuLevanta()
        => _condominioAtual.Id != Guid.Empty
            ? _condominioAtual.Id
            : throw new PedidoInvalido("Não há condomínio escolhido.");

    /// <summary>
    /// Quorum is computed for both convocations, so callers see both before choosing one. Points
    /// follow their number, deliberations follow the number of their point, and presences and votes
    /// are ordered by designation using the current culture.
    /// </summary>
    private static AssembleiaDetalhada Detalhar(Assembleia a) => new(
        a.Id, a.Tipo.ToString(), a.Data, a.Hora, a.Local, a.DataDaConvocatoria, a.Estado.ToString(),
        a.ConvocacaoUtilizada?.ToString(), a.PermilagemPresente,
        a.TemQuorum(Convocacao.Primeira), a.TemQuorum(Convocacao.Segunda),
        a.Pontos.OrderBy(p => p.Numero).Select(p => new PontoDaAssembleia(
            p.Id, p.Numero, p.Assunto, p.MaioriaExigida.ToString())).ToList(),
        a.Presencas.OrderBy(p => p.Designacao, StringComparer.CurrentCulture).Select(p => new PresencaNaAssembleia(
            p.FracaoId, p.Designacao, p.Permilagem.Valor, p.PorProcuracao)).ToList(),
        a.Deliberacoes.OrderBy(d => d.NumeroDoPonto).Select(d => new DeliberacaoDaAssembleia(
            d.Id, d.PontoId, d.NumeroDoPonto, d.Texto, d.MaioriaExigida.ToString(),
            d.AFavor, d.Contra, d.Abstencao, d.Aprovada,
            d.Votos.OrderBy(v => v.Designacao, StringComparer.CurrentCulture).Select(v => new VotoRegistado(
                v.FracaoId, v.Designacao, v.Permilagem.Valor, v.Sentido.ToString())).ToList()))
        .ToList());
}
