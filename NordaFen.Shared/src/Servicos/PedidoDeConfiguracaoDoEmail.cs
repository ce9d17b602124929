namespace NordaFen.Shared.Servicos;

/// <summary>O que a tela da configuração envia.
/// A <see cref="Senha"/> vai em claro só neste pedido.</summary>
public sealed record PedidoDeConfiguracaoDoEmail(
    string Servidor,
    int Porta,
    string Conta,
    string Senha,
    bool EnviarAosCondominos);
