using System;
using System.Collections.Generic;

namespace NordaFen.Contracts.Recibos;

/// <summary>
/// Pedido de proposta de recibo numa fração pelo valor indicado.
///
/// <para><see cref="Excluidos"/>: identificadores a excluir do cálculo da
/// proposta.</para>
/// </summary>
public sealed record PedidoDePropostaDeRecibo(Guid FracaoId, decimal Valor, IReadOnlyList<Guid>? Excluidos = null);
