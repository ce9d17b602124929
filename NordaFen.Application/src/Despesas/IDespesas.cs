/*
 * Declares two contracts for a condominium's costs. One takes each expense through recording,
 * correction, payment, undoing of payment and annulment, and every such step returns the resulting
 * expense record. The other keeps the suppliers, which are deactivated and reactivated rather than
 * removed.
 */
using NordaFen.Contracts.Despesas;

namespace NordaFen.Application.Despesas;

/// <summary>As despesas do condomínio e o seu pagamento.</summary>
public interface IDespesas
{
    Task<IReadOnlyList<DespesaRegistada>> DoAnoAsync(int ano, CancellationToken ct = default);

    /// <summary>Regista a conta do fornecedor.</summary>
    Task<DespesaRegistada> LancarAsync(PedidoDeDespesa pedido, CancellationToken ct = default);

    /// <summary>Corrige o lançamento.</summary>
    Task<DespesaRegistada> CorrigirAsync(Guid despesaId, PedidoDeDespesa pedido, CancellationToken ct = default);

    /// <summary>
    /// Records the payment of an expense; DesfazerPagamentoAsync reverses it.
    /// </summary>
    Task<DespesaRegistada> PagarAsync(Guid despesaId, PedidoDePagamentoDeDespesa pedido, CancellationToken ct = default);
    Task<DespesaRegistada> DesfazerPagamentoAsync(Guid despesaId, CancellationToken ct = default);

    /// <summary>Anula o lançamento.</summary>
    Task<DespesaRegistada> AnularAsync(Guid despesaId, CancellationToken ct = default);
}

/// <summary>Quem fornece ao condomínio.</summary>
public interface IFornecedores
{
    Task<IReadOnlyList<FornecedorRegistado>> DoCondominioAsync(CancellationToken ct = default);
    Task<FornecedorRegistado> RegistarAsync(PedidoDeFornecedor pedido, CancellationToken ct = default);
    Task<FornecedorRegistado> AlterarAsync(Guid fornecedorId, PedidoDeFornecedor pedido, CancellationToken ct = default);
    /// <summary>
    /// Deactivation returns the supplier's record, so the caller sees the new state; ReactivarAsync
    /// brings the supplier back.
    /// </summary>
    Task<FornecedorRegistado> DesactivarAsync(Guid fornecedorId, CancellationToken ct = default);
    Task<FornecedorRegistado> ReactivarAsync(Guid fornecedorId, CancellationToken ct = default);
}
