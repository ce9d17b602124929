using NordaFen.Contracts.Portal;

namespace NordaFen.Application.Portal;

/// <summary>
/// O acesso do condómino ao portal: o convite por e-mail, a reposição da senha e a retirada do acesso.
/// </summary>
public interface IConvitesAoPortal
{
    /// <summary>
    /// Sends the portal invitation to the owner by e-mail.
    /// </summary>
    Task<ConviteEnviado> ConvidarAsync(Guid condominoId, CancellationToken ct = default);

    /// <summary>Envia de novo o acesso a quem precisa de repor a senha.</summary>
    Task<ConviteEnviado> ReporSenhaAsync(Guid condominoId, CancellationToken ct = default);

    /// <summary>Retira o acesso do condómino ao portal deste condomínio.</summary>
    Task RetirarAcessoAsync(Guid condominoId, CancellationToken ct = default);

    /// <summary>É o que corre quando o convidado abre o link e define a senha.</summary>
    Task<SenhaDefinida> DefinirSenhaAsync(PedidoDeDefinicaoDeSenha pedido, CancellationToken ct = default);
}
