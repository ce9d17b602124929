using NordaFen.Domain.Comum;

namespace NordaFen.Infrastructure.Recibos;

/// <summary>
/// O PDF do recibo tal como foi emitido, guardado ao lado do pagamento, e as cópias que a
/// anulação e a correcção da data lhe acrescentam. O original nunca se substitui.
/// </summary>
public sealed class PdfDoRecibo : IDeCondominio
{
    private PdfDoRecibo() { } // EF Core

    public PdfDoRecibo(Guid pagamentoId, Guid condominioId, byte[] original, DateTimeOffset emitidoEm)
    {
        PagamentoId = pagamentoId;
        CondominioId = condominioId;
        Original = original;
        EmitidoEm = emitidoEm;
    }

    public Guid PagamentoId { get; private set; }
    public Guid CondominioId { get; private set; }
    public byte[] Original { get; private set; } = null!;
    public DateTimeOffset EmitidoEm { get; private set; }
    public byte[]? Anulado { get; private set; }
    public DateTimeOffset? AnuladoEm { get; private set; }
    public byte[]? Corrigido { get; private set; }
    public DateTimeOffset? CorrigidoEm { get; private set; }

    /// <summary>O que se entrega: o anulado, se o há; senão o corrigido; senão o original.</summary>
    public byte[] Actual => Anulado ?? Corrigido ?? Original;

    /// <summary>Guarda o PDF com a marca da anulação.</summary>
    public void GuardarAnulacao(byte[] pdf, DateTimeOffset em)
    {
        Anulado = pdf;
        AnuladoEm = em;
    }

    /// <summary>Guarda o PDF com a data corrigida; uma correcção seguinte substitui esta.</summary>
    public void GuardarCorreccao(byte[] pdf, DateTimeOffset em)
    {
        Corrigido = pdf;
        CorrigidoEm = em;
    }
}
