using NordaFen.Domain.Comum;

namespace NordaFen.Infrastructure.Recibos;

/// <summary>
/// A "carinha" do condomínio nos seus documentos — o email remetente, o nome do
/// administrador que aparece nos recibos, as mensagens e a imagem da assinatura digitalizada.
/// É propriedade do condomínio.
/// </summary>
public sealed class DadosDosRecibos : IDeCondominio
{
    /// <summary>Uma assinatura é pequena — 300 KB cobre folgadamente. Mais do que isso é engano.</summary>
    public const int TamanhoMaximoDaAssinatura = 300 * 1024;

    /// <summary>Uma mensagem é um recado escrito à mão, não um mural.</summary>
    public const int TamanhoMaximoDaMensagem = 1000;

    /// <summary>Os formatos aceites para a assinatura: PNG e JPEG.</summary>
    public static readonly IReadOnlySet<string> TiposDeImagem =
        new HashSet<string> { "image/png", "image/jpeg" };

    public Guid CondominioId { get; private set; }
    public string? Email { get; private set; }
    public string? NomeDoAdministrador { get; private set; }
    public string? MensagemDePagamento { get; private set; }
    public string? MensagemAoCondomino { get; private set; }
    public byte[]? Assinatura { get; private set; }
    public string? TipoDaAssinatura { get; private set; }
    public bool EnviarPorEmailAoEmitir { get; private set; }

    private DadosDosRecibos() { }
    public DadosDosRecibos(Guid condominioId) => CondominioId = condominioId;

    /// <summary>Liga ou desliga o envio automático por email ao emitir.</summary>
    public void DefinirEnvioAoEmitir(bool ligado) => EnviarPorEmailAoEmitir = ligado;

    /// <summary>
    /// Email and administrator name are both cleaned before use; blank or whitespace-only values
    /// are stored as null.
    /// </summary>
    public void Alterar(string? email, string? nomeDoAdministrador)
    {
        email = Limpo(email);
        // The email is validated after trimming, so surrounding spaces never cause a rejection.
        if (email is not null && !System.Net.Mail.MailAddress.TryCreate(email, out _))
            throw new ArgumentException($"'{email}' não é um email válido.", nameof(email));

        Email = email;
        NomeDoAdministrador = Limpo(nomeDoAdministrador);
    }

    /// <summary>As duas ao mesmo tempo — a página grava-as no mesmo gesto.</summary>
    public void AlterarMensagens(string? dePagamento, string? origemDePagamento,
        string? aoCondomino, string? origemAoCondomino)
    {
        // The payment message is checked first, so if both are too long the error names
        // dePagamento.
        MensagemDePagamento = Mensagem(dePagamento, origemDePagamento, nameof(dePagamento));
        MensagemAoCondomino = Mensagem(aoCondomino, origemAoCondomino, nameof(aoCondomino));
    }

    private static string? Mensagem(string? texto, string? origem, string parametro)
    {
        // Line endings are normalised before the length check and the comparison, so a CRLF copy
        // of the original still matches it and counts one character per break.
        var limpo = (texto ?? "").Replace("\r\n", "\n").Trim();

        if (limpo.Length > TamanhoMaximoDaMensagem)
            throw new ArgumentException(
                $"Uma mensagem do recibo tem no máximo {TamanhoMaximoDaMensagem} caracteres.", parametro);

        // Uma mensagem igual à de origem não é uma diferença — é a de origem.
        return limpo == origem ? null : limpo;
    }

    /// <summary>
    /// Type is checked before size; the size limit is 300 × 1024 = 307200 bytes, and a 400000-byte
    /// image reports 390 KB because the division truncates.
    /// </summary>
    public void GuardarAssinatura(byte[] imagem, string tipo)
    {
        if (!TiposDeImagem.Contains(tipo))
            throw new ArgumentException("A assinatura tem de ser uma imagem PNG ou JPG.", nameof(tipo));
        if (imagem.Length == 0)
            throw new ArgumentException("A imagem da assinatura está vazia.", nameof(imagem));
        if (imagem.Length > TamanhoMaximoDaAssinatura)
            throw new ArgumentException(
                $"A imagem da assinatura tem {imagem.Length / 1024} KB; o máximo é {TamanhoMaximoDaAssinatura / 1024} KB.",
                nameof(imagem));

        // The array is stored as given.
        Assinatura = imagem;
        TipoDaAssinatura = tipo;
    }

    /// <summary>
    /// Image and type are cleared together so neither is left without the other.
    /// </summary>
    public void RemoverAssinatura()
    {
        Assinatura = null;
        TipoDaAssinatura = null;
    }

    /// <summary>Vazio e espaços são o mesmo — ficam null.</summary>
    private static string? Limpo(string? texto) =>
        string.IsNullOrWhiteSpace(texto) ? null : texto.Trim();
}
