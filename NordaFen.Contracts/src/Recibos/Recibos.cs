namespace NordaFen.Contracts.Recibos;

/// <summary>O pedido para corrigir a data de um recibo já emitido.</summary>
/// <param name="Data">A nova data do recibo.</param>
public sealed record PedidoDeCorrecaoDeData(System.DateOnly Data);

/// <summary>Um recibo pronto a imprimir: os dados do condomínio mais o recibo.</summary>
/// <param name="Assinatura">A assinatura de quem administra, em bytes.</param>
public sealed record ReciboParaImprimir(string Condominio, string Morada, string Nif, ReciboEmitido Recibo, string? Email = null, string? MensagemDePagamento = null, string? MensagemAoCondomino = null, string? NomeDoAdministrador = null, byte[]? Assinatura = null);
