namespace NordaFen.Application.Comum;

/// <summary>A linha que vai por baixo da mensagem a explicar que aquele endereço é de envio<br/>
/// automático — "Para qualquer assunto, escreva para &lt;endereço do condomínio&gt;".<br/><br/>Sem endereço para onde encaminhar, não há linha — e a mensagem fica como estava.</summary>
public static class NotaDosEmails
{
    /// <summary>
    /// Returns null whenever the condominium address is blank, even with a sender. With a blank
    /// sender only the second sentence is produced.
    /// </summary>
    public static string? Para(string? remetente, string? emailDoCondominio) =>
        string.IsNullOrWhiteSpace(emailDoCondominio)
            ? null
            : string.IsNullOrWhiteSpace(remetente)
                ? $"Para qualquer assunto, escreva para {emailDoCondominio}"
                : $"{remetente} é usado para envio de recibos automáticos. Para qualquer assunto, escreva para {emailDoCondominio}";
}
