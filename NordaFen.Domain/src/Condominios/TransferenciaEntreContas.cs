/*
 * Records money moved between two different accounts of one condominium, checked and rounded to
 * cents when it is built; the only later change it allows is a one-way cancellation.
 */
using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Condominios;

/// <summary>
/// Transferência de um valor positivo entre duas contas diferentes do condomínio; pode ser anulada.
/// </summary>
public sealed class TransferenciaEntreContas : Entidade, IDeCondominio
{
    private TransferenciaEntreContas() { }

    public TransferenciaEntreContas(Guid condominioId, DateOnly data, TipoDeConta de, TipoDeConta para, decimal valor, string? descricao)
    {
        // Enum.IsDefined rejects integers cast to TipoDeConta that match no declared member.
        if (!Enum.IsDefined(de) || !Enum.IsDefined(para))
        {
            throw new ArgumentOutOfRangeException(nameof(de), "Conta desconhecida.");
        }

        if (de == para)
        {
            throw new ArgumentException("Uma transferência é entre duas contas diferentes.", nameof(para));
        }

        if (valor <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(valor), valor, "Uma transferência tem de ter valor positivo.");
        }

        CondominioId = condominioId;
        Data = data;
        De = de;
        Para = para;
        // Rounded to cents with banker's rounding: 10.125 becomes 10.12 and 10.135 becomes 10.14.
        Valor = decimal.Round(valor, 2, MidpointRounding.ToEven);
        // A null, empty or whitespace-only description is stored as null; any other is trimmed.
        Descricao = string.IsNullOrWhiteSpace(descricao) ? null : descricao.Trim();
    }

    public Guid CondominioId { get; private set; }

    public DateOnly Data { get; private set; }

    /// <summary>Conta de onde sai o dinheiro.</summary>
    public TipoDeConta De { get; private set; }

    /// <summary>Conta para onde vai o dinheiro.</summary>
    public TipoDeConta Para { get; private set; }

    public decimal Valor { get; private set; }

    public string? Descricao { get; private set; }

    public bool Anulada { get; private set; }

    /// <summary>
    /// Cancellation cannot be undone, and a second call throws instead of silently succeeding.
    /// </summary>
    public void Anular()
    {
        if (Anulada)
        {
            throw new InvalidOperationException("A transferência já está anulada.");
        }

        Anulada = true;
    }
}
