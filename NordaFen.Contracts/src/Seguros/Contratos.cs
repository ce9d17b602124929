using System;
using System.Collections.Generic;

namespace NordaFen.Contracts.Seguros;

// =====================================================================
// Seguro — o seguro do condomínio, a sua distribuição pelas frações
// pelo capital seguro e a previsão dessa distribuição.
// =====================================================================

/// <summary>Pedido para emitir o seguro do condomínio: o ano, o valor total e a data de vencimento do pagamento das frações.</summary>
public sealed record PedidoDeSeguro(int Ano, decimal ValorTotal, DateOnly DataDeVencimento);

/// <summary>Pedido de previsão do seguro para um valor total: o seguro é distribuído pelas frações pelo capital seguro.</summary>
public sealed record PedidoDePrevisaoDoSeguro(decimal ValorTotal);

/// <summary>Parte do seguro de uma fração: o capital seguro da fração e o valor que lhe cabe.</summary>
public sealed record ParteDoSeguro(Guid FracaoId, string Fracao, decimal CapitalSeguro, decimal Valor);

/// <summary>Previsão do seguro: o valor total do seguro, o capital seguro total e a parte de cada fração.</summary>
public sealed record PrevisaoDoSeguro(decimal ValorTotal, decimal CapitalSeguroTotal, IReadOnlyList<ParteDoSeguro> Partes);

/// <summary>O seguro do condomínio de um ano, emitido sobre as frações: o valor total, as datas de emissão e de vencimento do pagamento, o número de frações, o valor pago e se o seguro foi anulado.</summary>
public sealed record SeguroEmitido(Guid Id, int Ano, decimal ValorTotal, DateOnly DataDeEmissao, DateOnly DataDeVencimento, int Fracoes, decimal Pago, bool Anulado);
