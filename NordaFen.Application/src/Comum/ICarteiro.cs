namespace NordaFen.Application.Comum;

/// <summary>Entrega o correio que a aplicação envia.</summary>
public interface ICarteiro
{
    /// <summary>Há caminho de saída para o correio.</summary>
    bool Configurado { get; }

    /// <summary>O endereço de onde o correio sai.</summary>
    string Remetente { get; }

    /// <summary>
    /// Quando definido, o correio segue para este endereço em vez do destinatário verdadeiro;
    /// vazio entrega ao destinatário de verdade.
    /// </summary>
    string? DestinoDeEnsaio { get; }

    /// <summary>Entrega a mensagem.</summary>
    Task EnviarAsync(MensagemDeEmail mensagem, CancellationToken ct = default);
}
