using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Condominios;

/// <summary>
/// Uma conta do condomínio, com o saldo inicial que ela tinha quando o condomínio entrou no sistema.
/// O saldo seguinte não se guarda: deriva-se dos lançamentos ligados a esta conta.
/// </summary>
public sealed class Conta : Entidade, IDeCondominio
{
    private Conta() { } // ORM

    internal Conta(Guid condominioId, TipoDeConta tipo)
    {
        CondominioId = condominioId;
        Tipo = tipo;
    }

    public Guid CondominioId { get; private set; }
    public TipoDeConta Tipo { get; private set; }
    public decimal SaldoInicial { get; private set; }

    /// <summary>A designação que aparece nos documentos da firma.</summary>
    public string Designacao => NomeDe(Tipo);

    /// <summary>
    /// Every value of TipoDeConta needs a case here. A value with no case throws, and so would the
    /// Designacao of its account.
    /// </summary>
    public static string NomeDe(TipoDeConta tipo) => tipo switch
    {
        TipoDeConta.DepositosAOrdem => "Depósitos à ordem",
        TipoDeConta.FundoComumDeReserva => "Fundo comum de reserva",
        TipoDeConta.Caixa => "Caixa",
        _ => throw new ArgumentOutOfRangeException(nameof(tipo), tipo, "Tipo de conta desconhecido."),
    };

    internal void DefinirSaldoInicial(decimal saldo)
    {
        if (saldo < 0m)
            throw new ArgumentOutOfRangeException(nameof(saldo), saldo, $"O saldo inicial da conta '{Designacao}' não pode ser negativo.");

        // The balance is rounded to the cent with banker's rounding. For example, 10.005 becomes
        // 10.00.
        SaldoInicial = decimal.Round(saldo, 2, MidpointRounding.ToEven);
    }
}
