using NordaFen.Contracts.ContasCorrentes;

namespace NordaFen.Application.ContasCorrentes;

/// <summary>As contas-correntes das frações — quem deve, e quem pagou a mais.</summary>
public interface IConsultaDeContasCorrentes
{
    /// <summary>Tudo o que entrou e saiu de uma fração.</summary>
    Task<ExtratoDaFracao> ExtratoAsync(Guid fracaoId, CancellationToken ct = default);

    /// <summary>Quanto há em dívida no condomínio.</summary>
    Task<ResumoDeContasCorrentes> ResumoAsync(CancellationToken ct = default);
}
