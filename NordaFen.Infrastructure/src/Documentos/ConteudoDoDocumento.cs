using NordaFen.Domain.Comum;

namespace NordaFen.Infrastructure.Documentos;

/// <summary>
/// Os bytes ficam fora do Documento para o EF Core não os carregar em cada
/// listagem. O vínculo é o Id do documento.
/// </summary>
public sealed class ConteudoDoDocumento : IDeCondominio
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization; application code uses the public
    /// constructor.
    /// </summary>
    private ConteudoDoDocumento()
    {
    }

    public ConteudoDoDocumento(Guid documentoId, Guid condominioId, byte[] bytes)
    {
        DocumentoId = documentoId;
        CondominioId = condominioId;
        Bytes = bytes;
    }

    /// <summary>
    /// Same value as the owning document's Id, which is how the content is linked to it.
    /// </summary>
    public Guid DocumentoId { get; private set; }

    public Guid CondominioId { get; private set; }

    public byte[] Bytes { get; private set; }
}
