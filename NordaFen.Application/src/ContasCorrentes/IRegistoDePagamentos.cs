using NordaFen.Contracts.ContasCorrentes;

namespace NordaFen.Application.ContasCorrentes;

/// <summary>Regista a entrada de cada pagamento.</summary>
public interface IRegistoDePagamentos
{
    /// <summary>
    /// Records one payment and returns the response, which is worked out from it.
    /// </summary>
    Task<RespostaDePagamento> RegistarAsync(PedidoDePagamento pedido, CancellationToken ct = default);
}
