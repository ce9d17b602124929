/*
 * Immutable record of an archived document's metadata, compared by value; Data holds only a date,
 * while CarregadoEm keeps a timestamp with its offset.
 */
namespace NordaFen.Contracts.Documentos;

public sealed record DocumentoArquivado(
    Guid Id,
    Guid TipoId,
    string Tipo,
    string Titulo,
    DateOnly Data,
    string NomeDoFicheiro,
    string TipoDeConteudo,
    long Tamanho,
    bool VisivelAosCondominos,
    DateTimeOffset CarregadoEm);
