namespace NordaFen.Application.Comum;

/// <summary>O que vai numa mensagem, com um anexo opcional.</summary>
public sealed record MensagemDeEmail(
    string Para,
    string? NomeDoDestinatario,
    string? NomeDoRemetente,
    string? ResponderPara,
    string Assunto,
    string Corpo,
    string? Nota,
    string? Despedida,
    AnexoDeEmail? Anexo
);

/// <summary>
/// Tipo is the content type; Conteudo is held by reference, not copied.
/// </summary>
public sealed record AnexoDeEmail(string Nome, string Tipo, byte[] Conteudo);
