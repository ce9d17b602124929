using System.Threading.Tasks;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// A configuração de e-mail usada para o envio das mensagens.
/// </summary>
public interface IConfiguracaoDoEmail
{
    /// <summary>Lê a configuração.</summary>
    Task<ConfiguracaoDoEmail> LerAsync();

    /// <summary>
    /// Ensaia o serviço com a configuração do pedido, sem a gravar (o botão
    /// «Testar»).
    /// </summary>
    Task EnsaiarAsync(PedidoDeConfiguracaoDoEmail pedido);

    /// <summary>Grava (substituindo).</summary>
    Task GravarAsync(PedidoDeConfiguracaoDoEmail pedido);

    /// <summary>
    /// Apaga-a: devolve a entrega por e-mail ao estado de por configurar.
    /// </summary>
    Task ApagarAsync();
}
