/*
 * Manages document types and archived documents through the EF Core context: listing types with
 * how many documents use each, creating, renaming and removing types, and uploading, editing,
 * listing, removing and downloading documents. Listing and creating types first seed the default
 * types when the types table is empty. Domain construction and mutation calls are wrapped in
 * Traducao.Traduzir. File bytes live in a separate content row keyed by the document id. Results
 * are built by Descrever from a freshly loaded map of type id to name.
 */
namespace NordaFen.Infrastructure.Documentos;

using Microsoft.EntityFrameworkCore;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Comum;
using NordaFen.Application.Documentos;
using NordaFen.Contracts.Documentos;
using NordaFen.Domain.Documentos;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.Data;

/// <summary>Arquivo de documentos - os tipos, e cada documento com a data que tem de ter.</summary>
public sealed class ArquivoDeDocumentos(
    NordaFenDbContext db,
    ICondominioAtual condominioAtual,
    IRelogio relogio) : IArquivoDeDocumentos
{
    public async Task<IReadOnlyList<TipoDeDocumentoRegistado>> TiposAsync(CancellationToken ct = default)
    {
        // Seeding first means the very first listing already returns the default types, each with
        // a count of zero.
        await GarantirTiposAsync(ct);

        // Types with no documents get no entry here, so GetValueOrDefault below turns them into a
        // count of 0.
        var usos = await db.Documentos
            .GroupBy(d => d.TipoId)
            .Select(g => new { TipoId = g.Key, Quantos = g.Count() })
            .ToDictionaryAsync(g => g.TipoId, g => g.Quantos, ct);

        var tipos = await db.TiposDeDocumento.AsNoTracking().ToListAsync(ct);

        // Sorting happens in memory, so the order follows the current culture rather than the
        // database collation.
        return tipos
            .OrderBy(t => t.Nome, StringComparer.CurrentCulture)
            .Select(t => new TipoDeDocumentoRegistado(t.Id, t.Nome, usos.GetValueOrDefault(t.Id)))
            .ToList();
    }

    public async Task<TipoDeDocumentoRegistado> CriarTipoAsync(PedidoDeTipoDeDocumento pedido, CancellationToken ct = default)
    {
        await GarantirTiposAsync(ct);

        // The duplicate check uses the name held by the new entity, not the raw request value.
        var tipo = Traducao.Traduzir(() => new TipoDeDocumento(CondominioId(), pedido.Nome));
        // A null exclusion compares against every existing type.
        await GarantirNomeLivreAsync(tipo.Nome, null, ct);

        db.TiposDeDocumento.Add(tipo);
        await db.SaveChangesAsync(ct);

        return new TipoDeDocumentoRegistado(tipo.Id, tipo.Nome, 0);
    }

    public async Task<TipoDeDocumentoRegistado> RenomearTipoAsync(Guid tipoId, PedidoDeTipoDeDocumento pedido, CancellationToken ct = default)
    {
        var tipo = await TipoAsync(tipoId, ct);

        // The entity's own id is excluded from the check, so renaming "Atas" to "ATAS" passes even
        // though the names match ignoring case.
        Traducao.Traduzir(() => tipo.Renomear(pedido.Nome));
        await GarantirNomeLivreAsync(tipo.Nome, tipo.Id, ct);
        await db.SaveChangesAsync(ct);

        // The count is read after saving, so the response reflects the stored state.
        var usos = await db.Documentos.CountAsync(d => d.TipoId == tipo.Id, ct);
        return new TipoDeDocumentoRegistado(tipo.Id, tipo.Nome, usos);
    }

    public async Task RemoverTipoAsync(Guid tipoId, CancellationToken ct = default)
    {
        var tipo = await TipoAsync(tipoId, ct);

        // A type still used by any document cannot be removed; the error reports how many
        // documents use it.
        var usos = await db.Documentos.CountAsync(d => d.TipoId == tipo.Id, ct);
        if (usos > 0)
            throw new PedidoInvalido($"Há {usos} documento(s) do tipo '{tipo.Nome}'. Mude-lhes o tipo antes de o remover.");

        db.TiposDeDocumento.Remove(tipo);
        await db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<DocumentoArquivado>> ListarAsync(bool soVisiveis, CancellationToken ct = default)
    {
        var query = db.Documentos.AsNoTracking();
        // With soVisiveis set, only documents flagged as visible to condóminos are returned.
        if (soVisiveis)
            query = query.Where(d => d.VisivelAosCondominos);

        var documentos = await query.ToListAsync(ct);
        var tipos = await NomesDosTiposAsync(ct);

        // Newest date first; documents on the same date are ordered by title in the current
        // culture.
        return documentos
            .OrderByDescending(d => d.Data)
            .ThenBy(d => d.Titulo, StringComparer.CurrentCulture)
            .Select(d => Descrever(d, tipos))
            .ToList();
    }

    public async Task<DocumentoArquivado> CarregarAsync(PedidoDeDocumento pedido, string nomeDoFicheiro,
        byte[] conteudo, CancellationToken ct = default)
    {
        var tipo = await TipoAsync(pedido.TipoId, ct);
        // The upload time comes from IRelogio rather than the system clock.
        var documento = Traducao.Traduzir(() => Documento.Carregar(tipo, pedido.Titulo, pedido.Data,
            pedido.VisivelAosCondominos, nomeDoFicheiro, conteudo, relogio.Agora));

        db.Documentos.Add(documento);
        // The content row shares the document's id and condominium id, and both rows are written
        // by the same SaveChangesAsync.
        db.ConteudosDosDocumentos.Add(new ConteudoDoDocumento(documento.Id, documento.CondominioId, conteudo));
        await db.SaveChangesAsync(ct);

        var tipos = await NomesDosTiposAsync(ct);
        return Descrever(documento, tipos);
    }

    public async Task<DocumentoArquivado> AlterarAsync(Guid documentoId, PedidoDeDocumento pedido, CancellationToken ct = default)
    {
        var documento = await DocumentoAsync(documentoId, ct);
        var tipo = await TipoAsync(pedido.TipoId, ct);

        // Only type, title, date and visibility can change here; the file name and bytes are not
        // passed.
        Traducao.Traduzir(() => documento.Alterar(tipo, pedido.Titulo, pedido.Data, pedido.VisivelAosCondominos));
        await db.SaveChangesAsync(ct);

        var tipos = await NomesDosTiposAsync(ct);
        return Descrever(documento, tipos);
    }

    public async Task RemoverAsync(Guid documentoId, CancellationToken ct = default)
    {
        var documento = await DocumentoAsync(documentoId, ct);
        db.Documentos.Remove(documento);
        await db.SaveChangesAsync(ct);
    }

    public async Task<(byte[] Conteudo, string NomeDoFicheiro, string TipoDeConteudo)?> FicheiroAsync(
        Guid documentoId, bool soVisiveis, CancellationToken ct = default)
    {
        // When soVisiveis is false the condition reduces to the id match. Only two columns are
        // projected, so the bytes are not loaded here.
        var documento = await db.Documentos.AsNoTracking()
            .Where(d => d.Id == documentoId && (!soVisiveis || d.VisivelAosCondominos))
            .Select(d => new { d.TipoDeConteudo, d.NomeDoFicheiro })
            .SingleOrDefaultAsync(ct);
        if (documento is null)
            return null;

        var bytes = await db.ConteudosDosDocumentos.AsNoTracking()
            .Where(c => c.DocumentoId == documentoId)
            .Select(c => c.Bytes)
            .SingleOrDefaultAsync(ct);
        // A missing content row yields null, just like a missing or hidden document.
        if (bytes is null)
            return null;

        return (bytes, documento.NomeDoFicheiro, documento.TipoDeConteudo);
    }

    private async Task GarantirTiposAsync(CancellationToken ct)
    {
        // Any existing type at all skips seeding.
        if (await db.TiposDeDocumento.AnyAsync(ct))
            return;

        // CondominioId throws when no condominium is chosen, so seeding needs one.
        db.TiposDeDocumento.AddRange(TipoDeDocumento.DeOrigem(CondominioId()));
        await db.SaveChangesAsync(ct);
    }

    private async Task GarantirNomeLivreAsync(string nome, Guid? excepto, CancellationToken ct)
    {
        // All other names are loaded and compared in memory, because the comparison is
        // culture-aware and ignores case.
        var nomeDeTodos = await db.TiposDeDocumento
            .Where(t => t.Id != excepto)
            .Select(t => t.Nome)
            .ToListAsync(ct);

        if (nomeDeTodos.Any(n => string.Equals(n, nome, StringComparison.CurrentCultureIgnoreCase)))
            throw new PedidoInvalido($"Já há um tipo de documento chamado '{nome}'.");
    }

    private async Task<Dictionary<Guid, string>> NomesDosTiposAsync(CancellationToken ct) =>
        await db.TiposDeDocumento.AsNoTracking().ToDictionaryAsync(t => t.Id, t => t.Nome, ct);

    private static DocumentoArquivado Descrever(Documento d, IReadOnlyDictionary<Guid, string> tipos) => new(
        d.Id,
        d.TipoId,
        tipos.GetValueOrDefault(d.TipoId, "—"),
        d.Titulo,
        d.Data,
        d.NomeDoFicheiro,
        d.TipoDeConteudo,
        d.Tamanho,
        d.VisivelAosCondominos,
        d.CarregadoEm);

    /// <summary>
    /// The entity is tracked, so callers that change it can persist the change with
    /// SaveChangesAsync; an unknown id throws PedidoInvalido.
    /// </summary>
    private async Task<TipoDeDocumento> TipoAsync(Guid tipoId, CancellationToken ct) =>
        await db.TiposDeDocumento.SingleOrDefaultAsync(t => t.Id == tipoId, ct)
        ?? throw new PedidoInvalido("Esse tipo de documento não existe neste condomínio.");

    private async Task<Documento> DocumentoAsync(Guid documentoId, CancellationToken ct) =>
        await db.Documentos.SingleOrDefaultAsync(d => d.Id == documentoId, ct)
        ?? throw new PedidoInvalido("O documento não existe neste condomínio.");

    private Guid CondominioId()
    {
        // Guid.Empty is taken to mean that no condominium has been chosen.
        if (condominioAtual.Id == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");
        return condominioAtual.Id;
    }
}
