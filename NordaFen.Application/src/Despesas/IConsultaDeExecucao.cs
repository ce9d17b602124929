using NordaFen.Contracts.Despesas;

namespace NordaFen.Application.Despesas;

/// <summary>O mapa de execução do orçamento: cada rubrica confrontada com o que foi gasto nela.</summary>
public interface IConsultaDeExecucao
{
    /// <summary>A execução do orçamento do ano.</summary>
    Task<ExecucaoDoOrcamento> DoAnoAsync(int ano, CancellationToken ct = default);
}
