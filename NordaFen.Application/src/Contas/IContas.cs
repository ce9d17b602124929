using NordaFen.Contracts.Contas;

namespace NordaFen.Application.Contas;

/// <summary>O dinheiro do condomínio, conta a conta.</summary>
public interface IContas
{
    /// <summary>
    /// The balance of each account in the current building.
    /// </summary>
    Task<ResumoDasContas> ResumoAsync(CancellationToken ct = default);

    /// <summary>Os movimentos da conta entre as duas datas.</summary>
    Task<ExtratoDaConta> ExtratoAsync(string conta, DateOnly de, DateOnly ate, CancellationToken ct = default);

    /// <summary>
    /// Moves money between accounts and returns the summary after the transfer.
    /// </summary>
    Task<ResumoDasContas> TransferirAsync(PedidoDeTransferencia pedido, CancellationToken ct = default);

    /// <summary>Anula uma transferência — o dinheiro volta para onde estava.</summary>
    Task<ResumoDasContas> AnularTransferenciaAsync(Guid transferenciaId, CancellationToken ct = default);

    /// <summary>Define a parte que vai para o Fundo de Reserva.</summary>
    Task<ResumoDasContas> DefinirFundoDeReservaNaDoAsync(PedidoDeFundoDeReservaNaDo pedido, CancellationToken ct = default);
}
