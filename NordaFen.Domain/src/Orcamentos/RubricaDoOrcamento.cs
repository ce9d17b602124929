/*
 * A budget line item tied to its budget through OrcamentoId. It can be created only from this
 * assembly, through the internal constructor.
 */
namespace NordaFen.Domain.Orcamentos;

using NordaFen.Domain.Comum;

/// <summary>
/// Uma das rubricas do orçamento anual: electricidade, seguro, manutenção do elevador...
/// O orçamento é a soma delas.
/// </summary>
public sealed class RubricaDoOrcamento : Entidade
{
    private RubricaDoOrcamento()
    {
    }

    /// <summary>
    /// Trims the description and rejects blank ones, and rejects zero or negative values. The value
    /// is rounded to cents with banker's rounding, so 10.125 becomes 10.12 and 10.135 becomes
    /// 10.14.
    /// </summary>
    internal RubricaDoOrcamento(Guid orcamentoId, string descricao, decimal valorAnual)
    {
        if (string.IsNullOrWhiteSpace(descricao))
        {
            throw new ArgumentException("A descrição da rubrica é obrigatória.", nameof(descricao));
        }

        if (valorAnual <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(valorAnual), valorAnual,
                "Uma rubrica tem de ter valor positivo.");
        }

        OrcamentoId = orcamentoId;
        Descricao = descricao.Trim();
        ValorAnual = decimal.Round(valorAnual, 2, MidpointRounding.ToEven);
    }

    public Guid OrcamentoId { get; private set; }

    public string Descricao { get; private set; } = default!;

    public decimal ValorAnual { get; private set; }
}
