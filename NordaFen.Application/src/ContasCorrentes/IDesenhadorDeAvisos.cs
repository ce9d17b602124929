using NordaFen.Contracts.ContasCorrentes;

namespace NordaFen.Application.ContasCorrentes;

/// <summary>Desenha o aviso de cobrança em PDF.</summary>
public interface IDesenhadorDeAvisos
{
    /// <summary>
    /// Draws one notice as a PDF.
    /// </summary>
    byte[] Desenhar(AvisoDeCobranca aviso);
    /// <summary>
    /// Draws the whole batch as PDF bytes.
    /// </summary>
    byte[] Desenhar(LoteDeAvisos lote);
}
