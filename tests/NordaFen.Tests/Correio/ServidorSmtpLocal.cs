using System.Diagnostics;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace NordaFen.Tests.Correio;

/// <summary>
/// O servidor SMTP local de stubs/smtp, arrancado numa porta livre para os testes: STARTTLS com um
/// certificado para localhost, AUTH de um só utilizador, e cada mensagem gravada como .eml numa
/// pasta temporária. Pára quando se fecha a entrada padrão do processo.
/// </summary>
public sealed class ServidorSmtpLocal : IDisposable
{
    public const string Utilizador = "administracao@nordafen.test";
    public const string Senha = "senha-do-servidor-local";

    private readonly Process _processo;

    public int Porta { get; }
    public string Pasta { get; } = Directory.CreateTempSubdirectory("nordafen-eml-").FullName;

    public ServidorSmtpLocal()
    {
        var arranque = new ProcessStartInfo("/usr/bin/python3")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            // A porta 0: o servidor escolhe uma livre e di-la na linha "pronto <porta>".
            ArgumentList = { Guiao(), "0", Pasta, Utilizador, Senha }
        };
        _processo = Process.Start(arranque)!;
        if (_processo.StandardOutput.ReadLine()?.Split(' ') is not ["pronto", var porta])
            throw new InvalidOperationException("O servidor SMTP local não arrancou (python3-aiosmtpd e openssl instalados? corre como root?).");
        Porta = int.Parse(porta);

        // O .NET relê o armazém de confiança só de tantos em tantos segundos: espera-se que já
        // confie no certificado novo, para um segundo servidor no mesmo processo.
        for (var limite = DateTime.UtcNow.AddSeconds(15); ; Thread.Sleep(500))
        {
            using var cliente = new SmtpClient();
            try
            {
                cliente.Connect("localhost", Porta, SecureSocketOptions.StartTls);
                cliente.Disconnect(quit: true);
                break;
            }
            catch (SslHandshakeException) when (DateTime.UtcNow < limite)
            {
            }
        }
    }

    /// <summary>As mensagens recebidas para um endereço, pela ordem de chegada.</summary>
    public List<MimeMessage> MensagensPara(string endereco) => Directory.GetFiles(Pasta, "*.eml").Order()
        .Select(ficheiro => MimeMessage.Load(ficheiro))
        .Where(m => m.To.Mailboxes.Any(c => string.Equals(c.Address, endereco, StringComparison.OrdinalIgnoreCase)))
        .ToList();

    public void Dispose()
    {
        _processo.StandardInput.Close();
        if (!_processo.WaitForExit(15_000))
            _processo.Kill();
        _processo.Dispose();
        Directory.Delete(Pasta, recursive: true);
    }

    // O guião está em stubs/smtp, na raiz do repositório, acima da pasta de saída dos testes.
    private static string Guiao()
    {
        for (var pasta = new DirectoryInfo(AppContext.BaseDirectory); pasta is not null; pasta = pasta.Parent)
        {
            var guiao = Path.Combine(pasta.FullName, "stubs", "smtp", "servidor_smtp.py");
            if (File.Exists(guiao))
                return guiao;
        }
        throw new FileNotFoundException("stubs/smtp/servidor_smtp.py não encontrado.");
    }
}
