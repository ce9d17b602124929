/*
 * Immutable records for document types, each with a document count, and for requests creating
 * types and documents.
 */
namespace NordaFen.Contracts.Documentos;

public sealed record TipoDeDocumentoRegistado(
    Guid Id,
    string Nome,
    int Documentos);

public sealed record PedidoDeTipoDeDocumento(string Nome);

public sealed record PedidoDeDocumento(
    Guid TipoId,
    string Titulo,
    DateOnly Data,
    bool VisivelAosCondominos);
