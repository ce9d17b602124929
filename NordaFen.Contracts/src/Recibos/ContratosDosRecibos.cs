using System;

namespace NordaFen.Contracts.Recibos
{
    /// <summary>Quando é que o recibo foi enviado por email, para quem, e como correu.</summary>
    public sealed record EnvioPorEmail(
        DateTimeOffset Em,
        string? Estado,
        string? Para,
        string? Destinatario,
        bool Ensaio,
        string? Erro);

    /// <summary>Estado do envio de recibos por email.</summary>
    public sealed record EstadoDoEmail(
        bool Configurado,
        string? DestinoDeEnsaio,
        bool EnviarAoEmitir = false);

    /// <summary>Se o recibo é enviado por email quando é emitido.</summary>
    public sealed record PedidoDeEnvioAoEmitir(bool Ligado);

    /// <summary>Informação que aparece no email e no recibo.</summary>
    public sealed record ConfiguracaoDosRecibos(
        string? Email,
        string? NomeDoAdministrador,
        string? MensagemDePagamento,
        string? MensagemAoCondomino,
        bool TemAssinatura,
        string? MensagemDePagamentoDeOrigem,
        string? MensagemAoCondominoDeOrigem);

    /// <summary>Pedido de guardar a informação que aparece no email e no recibo.</summary>
    public sealed record PedidoDeConfiguracaoDosRecibos(
        string Email,
        string NomeDoAdministrador,
        string MensagemDePagamento,
        string MensagemAoCondomino);

    /// <summary>Pedido de guardar uma assinatura para o recibo.</summary>
    public sealed record PedidoDeAssinatura(
        string TipoDeImagem,
        string ImagemEmBase64);

    /// <summary>Pedido de anular um recibo, com o motivo.</summary>
    public sealed record PedidoDeAnulacaoDeRecibo(string Motivo);
}
