using NordaFen.Contracts.Orcamentos;

namespace NordaFen.Application.Orcamentos;

/// <summary>O orçamento do condomínio: as rubricas de gasto, ano a ano.</summary>
public interface IOrcamentos
{
    /// <summary>
    /// A short form of each year's budget.
    /// </summary>
    Task<IReadOnlyList<OrcamentoResumido>> ListarAsync(CancellationToken ct = default);

    /// <summary>O orçamento do ano.</summary>
    Task<OrcamentoDetalhado> DoAnoAsync(int ano, CancellationToken ct = default);

    /// <summary>Cria o orçamento do ano.</summary>
    Task<OrcamentoDetalhado> CriarAsync(int ano, CancellationToken ct = default);

    /// <summary>
    /// The budget is addressed by year, not by id. Each change returns the whole budget.
    /// </summary>
    Task<OrcamentoDetalhado> AcrescentarRubricaAsync(int ano, PedidoDeRubrica pedido, CancellationToken ct = default);
    /// <summary>
    /// Removes a line item, chosen by its id within that year's budget.
    /// </summary>
    Task<OrcamentoDetalhado> RemoverRubricaAsync(int ano, Guid rubricaId, CancellationToken ct = default);
    /// <summary>
    /// Approves the year's budget using the data in the request.
    /// </summary>
    Task<OrcamentoDetalhado> AprovarAsync(int ano, PedidoDeAprovacao pedido, CancellationToken ct = default);
}
