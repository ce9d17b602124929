using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Condominios;

/// <summary>
/// A quota em vigor a partir de uma data: os encargos referentes a um mês são a quota de esse mês,
/// <b>igual para toda a fracção</b> — não há uma quota por fracção num mês, portanto não há uma
/// linha por fracção na tabela: a tabela guarda o valor de cada MUDANÇA.
/// </summary>
public sealed class ValorDeQuota : Entidade, IDeCondominio
{
    private ValorDeQuota() { } // ORM

    internal ValorDeQuota(Guid condominioId, DateOnly desde, decimal quota, decimal fundoDeReserva, bool exigirMinimoLegal = true)
    {
        // A vigência must start on the first of a month, because QuotaFixaEm looks values up by
        // the first day of each month.
        if (desde.Day != 1)
            throw new ArgumentException("Uma vigência começa no primeiro dia de um mês.", nameof(desde));

        CondominioId = condominioId;
        Desde = desde;
        Corrigir(quota, fundoDeReserva, exigirMinimoLegal);
    }

    internal void Corrigir(decimal quota, decimal fundoDeReserva, bool exigirMinimoLegal = true)
    {
        // The fee must be strictly positive, but the reserve portion may be zero.
        if (quota <= 0m)
            throw new ArgumentOutOfRangeException(nameof(quota), quota, "A quota tem de ser positiva.");
        if (fundoDeReserva < 0m)
            throw new ArgumentOutOfRangeException(nameof(fundoDeReserva), fundoDeReserva, "O fundo de reserva não pode ser negativo.");
        decimal minimo = quota * Condominio.MinimoDoFundoDeReserva;
        // The minimum is checked against the amounts before rounding. For example, a fee of 50.00
        // needs a reserve portion of at least 5.00.
        if (exigirMinimoLegal && fundoDeReserva < minimo)
            throw new ArgumentOutOfRangeException(nameof(fundoDeReserva), fundoDeReserva,
                $"O fundo de reserva não pode ser inferior a 10% da quota ({minimo:N2} €).");

        // Both amounts are stored rounded to the cent.
        Quota = decimal.Round(quota, 2, MidpointRounding.ToEven);
        FundoDeReserva = decimal.Round(fundoDeReserva, 2, MidpointRounding.ToEven);
    }

    public Guid CondominioId { get; private set; }

    /// <summary>Primeiro dia de vigência deste valor.</summary>
    public DateOnly Desde { get; private set; }

    /// <summary>Quota de uma fracção num mês — igual para todas.</summary>
    public decimal Quota { get; private set; }

    /// <summary>Fundo de reserva de uma fracção num mês — parcela fixa.</summary>
    public decimal FundoDeReserva { get; private set; }

    /// <summary>O que uma fracção paga num mês: quota mais fundo de reserva.</summary>
    public decimal TotalMensal => Quota + FundoDeReserva;
}
