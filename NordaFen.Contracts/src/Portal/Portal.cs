using System;
using System.Collections.Generic;

namespace NordaFen.Contracts.Portal;

/// <summary>O estado de uma fracção no portal do condómino.</summary>
/// <param name="Estado">O estado no portal.</param>
/// <param name="ConvidadoEm">Quando foi enviado o convite, se alguma vez.</param>
public sealed record EstadoNoPortal(string Estado, DateTimeOffset? ConvidadoEm);

/// <summary>O resultado de enviar um convite para o portal.</summary>
/// <param name="Portal">O estado da fracção após o envio.</param>
/// <param name="Para">O endereço para onde o convite foi enviado.</param>
/// <param name="Destinatario">O nome de quem recebeu o convite.</param>
/// <param name="Ensaio">Verdadeiro quando não houve envio real.</param>
public sealed record ConviteEnviado(EstadoNoPortal Portal, string Para, string Destinatario, bool Ensaio);

/// <summary>Uma fracção de quem está no portal, com o seu saldo.</summary>
/// <param name="EmAtraso">O valor em atraso.</param>
public sealed record MinhaFracao(Guid FracaoId, string Designacao, string? Andar, decimal Saldo, decimal EmAtraso);

/// <summary>O portal de quem está ligado: o seu nome, as fracções de que é titular e os seus recibos.</summary>
public sealed record OMeuPortal(string Nome, IReadOnlyList<MinhaFracao> Fracoes, IReadOnlyList<NordaFen.Contracts.Recibos.ReciboEmitido> Recibos);

/// <summary>O pedido do condómino para definir a sua senha — o convite que recebeu e a senha.</summary>
public sealed record PedidoDeDefinicaoDeSenha(string Convite, string Senha);
