using NordaFen.Contracts.Recibos;

namespace NordaFen.Application.Recibos;

/// <summary>Desenha o recibo em PDF.</summary>
public interface IDesenhadorDeRecibos
{
    /// <summary>
    /// Takes a receipt ready to print and returns PDF bytes.
    /// </summary>
    byte[] Desenhar(ReciboParaImprimir recibo);
}
