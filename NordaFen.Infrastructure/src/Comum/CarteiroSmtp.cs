using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using NordaFen.Application.Comum;

namespace NordaFen.Infrastructure.Comum;

/// <summary>
/// Os ajustamentos da secção <c>Email</c> da configuração.
/// </summary>
public sealed class OpcoesDeEmail
{
    /// <summary>
    /// Name of the configuration section these options bind from; renaming it detaches every
    /// setting below.
    /// </summary>
    public const string Seccao = "Email";

    /// <summary>O servidor e a porta que recebem o correio.</summary>
    public string Servidor { get; set; } = "smtp.gmail.com";
    /// <summary>
    /// Port 465 switches EnviarAsync to TLS from the first byte; any other port, 587 included, uses
    /// STARTTLS.
    /// </summary>
    public int Porta { get; set; } = 587;

    /// <summary>Quem assina — também quem se autentica no servidor.</summary>
    public string? Utilizador { get; set; }

    /// <summary>A palavra-passe da caixa, para o servidor confirmar que é mesmo ela.</summary>
    public string? Senha { get; set; }

    /// <summary>Para onde vai o correio enquanto se ensaia.</summary>
    public string? DestinoDeEnsaio { get; set; }

    /// <summary>
    /// Se <c>true</c> entrega ao condómino pelo seu endereço e ignora o destino de ensaio
    /// (o estado de maturidade do envio real).
    /// </summary>
    public bool EnviarAosCondominos { get; set; }
}

/// <summary>
/// O correio a sair, por SMTP (STARTTLS na porta 587, TLS logo na 465). A
/// <i>implementação</i> fica aqui porque o liga a um servidor; a <i>decisão</i> de o pedir fica
/// nos serviços de contas correntes, que o podem testar sem rede.
/// </summary>
public sealed class CarteiroSmtp : ICarteiro
{
    private readonly OpcoesDeEmail _opcoes;

    public CarteiroSmtp(OpcoesDeEmail opcoes) => _opcoes = opcoes;

    /// <summary>Sem servidor configurado o programa arranca na mesma: enviar é que falha e diz porquê.</summary>
    public bool Configurado => !string.IsNullOrWhiteSpace(_opcoes.Utilizador)
        && !string.IsNullOrWhiteSpace(_opcoes.Senha)
        && (_opcoes.EnviarAosCondominos || !string.IsNullOrWhiteSpace(_opcoes.DestinoDeEnsaio));

    /// <summary>
    /// Para onde vai o correio quando não é para os condóminos: a caixa de ensaio; <c>null</c>
    /// quando se envia aos condóminos ou não há caixa de ensaio.
    /// </summary>
    public string? DestinoDeEnsaio => !_opcoes.EnviarAosCondominos && !string.IsNullOrWhiteSpace(_opcoes.DestinoDeEnsaio)
        ? _opcoes.DestinoDeEnsaio.Trim()
        : null;

    /// <summary>
    /// Trimmed user name as sender, or null when none is configured, so callers can tell there is
    /// no sender without sending.
    /// </summary>
    public string? Remetente => !string.IsNullOrWhiteSpace(_opcoes.Utilizador)
        ? _opcoes.Utilizador.Trim()
        : null;

    /// <summary>A versão de texto, para quem lê sem HTML.</summary>
    internal static string EmTexto(MensagemDeEmail mensagem)
    {
        // Trailing blanks are cut so the two line breaks below give exactly one empty line before
        // the note or the farewell.
        var corpo = new StringBuilder(mensagem.Corpo.TrimEnd());
        corpo.AppendLine().AppendLine();
        if (mensagem.Nota is { } nota)
        {
            corpo.AppendLine(nota).AppendLine();
        }
        corpo.Append(mensagem.Despedida.TrimEnd()).AppendLine();
        return corpo.ToString();
    }

    /// <summary>
    /// A versão em HTML: um parágrafo por bloco de texto, com os endereços web como ligações e a
    /// nota em letra mais pequena.
    /// </summary>
    internal static string EmHtml(MensagemDeEmail mensagem)
    {
        // Inline styles rather than a stylesheet, so the look travels inside the message body.
        var corpo = new StringBuilder("<div style=\"font-family: Arial, sans-serif; font-size: 14px; color: #222\">");
        corpo.Append(Paragrafos(mensagem.Corpo));
        if (mensagem.Nota is { } nota)
        {
            // The note gets its own smaller, greyer paragraphs, placed between the body and the
            // farewell.
            corpo.Append(Paragrafos(nota, " style=\"font-size: 11px; color: #666\""));
        }
        corpo.Append(Paragrafos(mensagem.Despedida));
        return corpo.Append("</div>").ToString();
    }

    public async Task EnviarAsync(MensagemDeEmail mensagem, CancellationToken ct = default)
    {
        // Checked before building the message, so a missing user, password or destination fails
        // with a readable reason instead of an SMTP error.
        if (!Configurado)
        {
            throw new InvalidOperationException("O envio de email não está configurado.");
        }

        // The null-forgiving operators rest on Configurado above, which has already rejected empty
        // user or password.
        var utilizador = _opcoes.Utilizador!;
        var senha = _opcoes.Senha!;

        var email = new MimeMessage();
        email.From.Add(new MailboxAddress(mensagem.NomeDoRemetente, utilizador));
        // A null recipient name becomes an empty display name, leaving only the address.
        email.To.Add(new MailboxAddress(mensagem.NomeDoDestinatario ?? "", mensagem.Para));
        if (mensagem.ResponderPara is { } resposta)
        {
            // Parse throws on a malformed reply address, so a bad value stops the send before
            // connecting.
            email.ReplyTo.Add(MailboxAddress.Parse(resposta));
        }
        email.Subject = mensagem.Assunto;

        // Both a text and an HTML body are sent, so the mail client picks whichever it can show.
        var partes = new BodyBuilder { TextBody = EmTexto(mensagem), HtmlBody = EmHtml(mensagem) };
        if (mensagem.Anexo is { } anexo)
        {
            partes.Attachments.Add(anexo.Nome, anexo.Conteudo, ContentType.Parse(anexo.Tipo));
        }
        email.Body = partes.ToMessageBody();

        using var cliente = new SmtpClient();
        // Thirty seconds per SMTP operation, so a silent server cannot hold the request forever.
        cliente.Timeout = 30_000;
        await cliente.ConnectAsync(_opcoes.Servidor, _opcoes.Porta,
            _opcoes.Porta == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls,
            ct);
        // The same user that signs the From line authenticates; many servers reject a From that
        // differs from the login.
        await cliente.AuthenticateAsync(utilizador, senha, ct);
        await cliente.SendAsync(email, ct);
        await cliente.DisconnectAsync(quit: true, ct);
    }

    // Os endereços web tornam-se ligações.
    private static readonly Regex Endereco = new(@"https?://[^\s<]+", RegexOptions.Compiled);

    /// <summary>
    /// Blocks are split on a blank line after CRLF becomes LF; empty entries are dropped, so three
    /// blank lines still give one paragraph break.
    /// </summary>
    internal static string Paragrafos(string texto, string estilo = "") =>
        string.Concat(texto.Replace("\r\n", "\n").Trim()
            .Split("\n\n", StringSplitOptions.RemoveEmptyEntries)
            .Select(bloco => $"<p{estilo}>{Paragrafo(bloco)}</p>"));

    /// <summary>
    /// The ampersand is escaped first, otherwise the entities produced for the other characters
    /// would be escaped a second time.
    /// </summary>
    internal static string Limpar(string texto) =>
        texto.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

    // Uma quebra simples passa a <br> — sem o leitor ver linhas coladas.
    internal static string Paragrafo(string bloco) =>
        string.Join("<br>", bloco.Split('\n').Select(linha => Endereco.Replace(Limpar(linha.Trim()),
            m =>
            {
                // A pontuação é de quem escreve, não do endereço.
                var endereco = m.Value.TrimEnd('.', ',', ';', ':', ')');
                return $"<a href=\"{endereco}\">{endereco}</a>{m.Value[endereco.Length..]}";
            })));
}
