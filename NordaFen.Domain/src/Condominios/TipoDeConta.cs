namespace NordaFen.Domain.Condominios;

/// <summary>
/// Starts at 1, so an unset 0 is no account type.
/// </summary>
public enum TipoDeConta
{
    /// <summary>Conta bancária de depósitos à ordem.</summary>
    DepositosAOrdem = 1,

    /// <summary>Fundo comum de reserva.</summary>
    FundoComumDeReserva = 2,

    /// <summary>Caixa em numerário.</summary>
    Caixa = 3
}
