using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Portal;
using NordaFen.Application.Recibos;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Portal;
using NordaFen.Contracts.Recibos;
using Microsoft.EntityFrameworkCore;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Portal;

/// <summary>
/// O acesso do condómino. Tudo parte do utilizador: é ele quem, com a sessão
/// e o condomínio do cartão, diz de que condómino é, e daí as frações em que
/// está inscrito — e, com elas, que contas e que recibos pode ver.
///
/// Este serviço não recebe nenhum condómino da porta. O que não vem do
/// utilizador autenticado não manda.
/// </summary>
public sealed class PortalDoCondomino : IPortal
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;
    private readonly IUtilizadorAtual _utilizadorAtual;
    private readonly IConsultaDeContasCorrentes _contasCorrentes;
    private readonly IRecibos _recibos;

    public PortalDoCondomino(
        NordaFenDbContext db,
        ICondominioAtual condominioAtual,
        IUtilizadorAtual utilizadorAtual,
        IConsultaDeContasCorrentes contasCorrentes,
        IRecibos recibos)
    {
        _db = db;
        _condominioAtual = condominioAtual;
        _utilizadorAtual = utilizadorAtual;
        _contasCorrentes = contasCorrentes;
        _recibos = recibos;
    }

    /// <inheritdoc />
    public async Task<OMeuPortal> OMeuAsync(CancellationToken ct = default)
    {
        // The owner always comes from the login and the chosen building; no owner id is accepted
        // from the caller.
        var (condominoId, nome) = await CondominoAsync(ct);

        var fracoes = await FracoesAsync(condominoId, ct);

        // A situação de cada fração, por dentro da fronteira da conta corrente.
        // Uma a uma, em sequência — o mesmo acesso, que não aguenta paralelo.
        var minhas = new List<MinhaFracao>();
        foreach (var fracao in fracoes)
        {
            // Each statement is awaited before the next starts because all calls share the one
            // context, which does not support concurrent queries.
            var extrato = await _contasCorrentes.ExtratoAsync(fracao.Id, ct);

            // A unit with no statement shows zero balance and zero arrears rather than being left
            // out of the list.
            minhas.Add(new MinhaFracao(
                fracao.Id, fracao.Designacao, fracao.Andar,
                Saldo: extrato?.Saldo ?? 0m,
                EmAtraso: extrato?.EmAtraso ?? 0m));
        }

        // Os recibos já assinados de todas.
        var recibos = await _recibos.DoCondominoAsync(
            condominoId, fracoes.Select(f => f.Id).ToList(), ct);

        return new OMeuPortal(nome, minhas, recibos);
    }

    /// <inheritdoc />
    public async Task<ExtratoDaFracao?> ExtratoAsync(Guid fracaoId, CancellationToken ct = default)
    {
        var (condominoId, _) = await CondominoAsync(ct);

        // Só de uma fração que é mesmo dele. De outra, nem se vê que existe.
        var fracoes = await FracoesAsync(condominoId, ct);

        // A unit the owner does not currently hold returns null, the same answer as an unknown
        // unit, so the response never reveals that another owner's unit exists.
        return fracoes.Any(f => f.Id == fracaoId)
            ? await _contasCorrentes.ExtratoAsync(fracaoId, ct)
            : null;
    }

    /// <inheritdoc />
    public async Task<(byte[] Pdf, string NomeDoFicheiro)?> PdfDoReciboAsync(
        Guid reciboId, CancellationToken ct = default)
    {
        var (condominoId, _) = await CondominoAsync(ct);

        var fracoes = (await FracoesAsync(condominoId, ct))
            .Select(f => f.Id).ToList();

        // Um recibo de outro condómino não se encontra entre os dele.
        var recibos = await _recibos.DoCondominoAsync(condominoId, fracoes, ct);

        // The receipt is looked up only among the owner's own receipts, so an id belonging to
        // someone else yields null exactly like an id that does not exist. SingleOrDefault throws
        // if the list ever holds the same id twice.
        var recibo = recibos.SingleOrDefault(r => r.Id == reciboId);
        if (recibo is null)
        {
            return null;
        }

        // The PDF is fetched by id only after ownership was proven above; the file name comes from
        // the owner's receipt record, not from the PDF call.
        var ficheiro = await _recibos.PdfAsync(reciboId, ct);

        return ficheiro is null
            ? null
            : (ficheiro, recibo.NomeDoFicheiro);
    }

    /// <summary>Quem somos nele. Há que ter dito de que condómino se é.</summary>
    private async Task<(Guid CondominoId, string Nome)> CondominoAsync(CancellationToken ct)
    {
        // Both ids must be set before any lookup; an empty building or user id means there is no
        // session context, so the request is refused rather than matched against nothing.
        if (_condominioAtual.Id == Guid.Empty || _utilizadorAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        // O acesso traz o condómino; o condómino é como a conta se diz moradora.
        // Entre os dois, isto é o que um acesso de condómino NÃO pode não ter:
        // de qual condómino do condomínio é.
        var condomino = await _db.Acessos.AsNoTracking()
            .Where(a => a.UtilizadorId == _utilizadorAtual.Id
                     && a.CondominioId == _condominioAtual.Id
                     && a.CondominoId != null)
            .Join(_db.Condominos,
                a => a.CondominoId,
                c => (Guid?)c.Id,
                (a, c) => new { c.Id, c.Nome })
            .SingleOrDefaultAsync(ct)
            ?? throw new PedidoInvalido(
                "A sua conta não está ligada a nenhum condómino deste condomínio.");

        // SingleOrDefaultAsync throws if one login is linked to two owners in the same building;
        // none raises PedidoInvalido.
        return (condomino.Id, condomino.Nome);
    }

    /// <summary>
    /// As frações que o condómino tem em titularidade — não as que já teve.
    /// </summary>
    private async Task<List<FracaoDoCondomino>> FracoesAsync(Guid condominoId, CancellationToken ct) =>
        await _db.Titularidades.AsNoTracking()
            .Where(t => t.CondominoId == condominoId && t.Ate == null)
            .Join(_db.Fracoes,
                t => t.FracaoId,
                f => f.Id,
                (t, f) => new FracaoDoCondomino(f.Id, f.Designacao, f.Andar))
            .ToListAsync(ct);

    /// <summary>Uma fração do condómino.</summary>
    private sealed record FracaoDoCondomino(Guid Id, string Designacao, string? Andar);
}
