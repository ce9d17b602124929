using NordaFen.Contracts.Documentos;

namespace NordaFen.Application.Documentos;

/// <summary>O arquivo digital do condomínio: os tipos de documento e os documentos.</summary>
public interface IArquivoDeDocumentos
{
    /// <summary>
    /// The document types of the archive.
    /// </summary>
    Task<IReadOnlyList<TipoDeDocumentoRegistado>> TiposAsync(CancellationToken ct = default);
    /// <summary>
    /// Creates a type. Renaming takes the same request.
    /// </summary>
    Task<TipoDeDocumentoRegistado> CriarTipoAsync(PedidoDeTipoDeDocumento pedido, CancellationToken ct = default);
    /// <summary>
    /// Renames the type.
    /// </summary>
    Task<TipoDeDocumentoRegistado> RenomearTipoAsync(Guid tipoId, PedidoDeTipoDeDocumento pedido, CancellationToken ct = default);
    /// <summary>
    /// Removes the type and returns nothing.
    /// </summary>
    Task RemoverTipoAsync(Guid tipoId, CancellationToken ct = default);

    /// <summary>
    /// Os documentos do arquivo; <paramref name="soVisiveis"/> deixa ver só os que estão visíveis
    /// para o portal do condómino.
    /// </summary>
    Task<IReadOnlyList<DocumentoArquivado>> ListarAsync(bool soVisiveis, CancellationToken ct = default);
    /// <summary>
    /// The file's name and bytes are passed apart from the request, which carries only the
    /// catalogue data.
    /// </summary>
    Task<DocumentoArquivado> CarregarAsync(PedidoDeDocumento pedido, string nomeDoFicheiro, byte[] conteudo, CancellationToken ct = default);
    /// <summary>
    /// Edits the catalogue data only. The file itself does not change.
    /// </summary>
    Task<DocumentoArquivado> AlterarAsync(Guid documentoId, PedidoDeDocumento pedido, CancellationToken ct = default);
    /// <summary>
    /// Removes the document and its file.
    /// </summary>
    Task RemoverAsync(Guid documentoId, CancellationToken ct = default);

    /// <summary>O conteúdo e o tipo de um documento; <c>null</c> se não há.</summary>
    Task<(byte[] Conteudo, string NomeDoFicheiro, string TipoDeConteudo)?> FicheiroAsync(Guid documentoId, bool soVisiveis, CancellationToken ct = default);
}
