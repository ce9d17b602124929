namespace NordaFen.Domain.Documentos;

using NordaFen.Domain.Comum;

/// <summary>
/// Um documento arquivado: a acta de uma assembleia, um orçamento, uma factura, um
/// contrato, a apólice de seguro. O ficheiro em si não entra no modelo — os metadados
/// sim.
/// </summary>
public sealed class Documento : Entidade, IDeCondominio
{
    /// <summary>Tamanho máximo aceite, em bytes: 20 MB.</summary>
    public const long TamanhoMaximo = 20L * 1024 * 1024;

    public const int TamanhoDoTitulo = 200;

    public const int TamanhoDoNomeDoFicheiro = 255;

    /// <summary>
    /// These are the characters that Windows filesystems reject in names. The path separators are
    /// also handled by stripping the path first.
    /// </summary>
    private const string CaracteresProibidos = "\\/:*?\"<>|";

    private Documento()
    {
    }

    private Documento(
        Guid condominioId,
        TipoDeDocumento tipo,
        string titulo,
        DateOnly data,
        bool visivelAosCondominos,
        string nomeDoFicheiro,
        string tipoDeConteudo,
        long tamanho,
        DateTimeOffset carregadoEm)
    {
        CondominioId = condominioId;
        // CondominioId is set on the line before this because Alterar compares the type's
        // condominium with it. Swapping the order would reject every type.
        Alterar(tipo, titulo, data, visivelAosCondominos);
        NomeDoFicheiro = nomeDoFicheiro;
        TipoDeConteudo = tipoDeConteudo;
        Tamanho = tamanho;
        CarregadoEm = carregadoEm;
    }

    public Guid CondominioId { get; private set; }

    public Guid TipoId { get; private set; }

    public string Titulo { get; private set; } = default!;

    public DateOnly Data { get; private set; }

    /// <summary>
    /// Se os condóminos o veem. O resto são documentos da administração, que só o
    /// administrador tem.
    /// </summary>
    public bool VisivelAosCondominos { get; private set; }

    public string NomeDoFicheiro { get; private set; } = default!;

    /// <summary>
    /// O conteúdo reconhecido no próprio ficheiro — application/pdf, image/jpeg,
    /// image/png —, nunca a extensão que o nome traz.
    /// </summary>
    public string TipoDeConteudo { get; private set; } = default!;

    public long Tamanho { get; private set; }

    public DateTimeOffset CarregadoEm { get; private set; }

    /// <summary>
    /// Carrega um ficheiro de conteúdo reconhecido. O nome do ficheiro é posto,
    /// já saneado, não como vem do cliente: tem a extensão verdadeira e nenhum
    /// caracter que um sistema de ficheiros rejeite.
    /// </summary>
    public static Documento Carregar(
        TipoDeDocumento tipo,
        string titulo,
        DateOnly data,
        bool visivelAosCondominos,
        string nomeDoFicheiro,
        byte[] conteudo,
        DateTimeOffset agora)
    {
        // The empty and too-large checks come before content recognition, so an empty file gets
        // its own message rather than "unrecognised type".
        if (conteudo.Length == 0)
        {
            throw new ArgumentException("O ficheiro está vazio.", nameof(conteudo));
        }

        if (conteudo.Length > TamanhoMaximo)
        {
            throw new ArgumentException(
                $"O ficheiro tem {conteudo.Length / 1024.0 / 1024:0.#} MB; o máximo são {TamanhoMaximo / 1024 / 1024} MB.",
                nameof(conteudo));
        }

        // The type comes only from the leading bytes, never from the client's name or the header
        // it declared. The extension in the stored name follows from this.
        var conteudoReconhecido = Reconhecer(conteudo)
            ?? throw new ArgumentException("Só se arquivam ficheiros PDF, JPG ou PNG.", nameof(conteudo));

        // The condominium is taken from the type, so a document always belongs to the same
        // condominium as its type.
        return new Documento(
            tipo.CondominioId, tipo, titulo, data, visivelAosCondominos,
            NomeLimpo(nomeDoFicheiro, conteudoReconhecido.Extensao), conteudoReconhecido.TipoDeConteudo,
            conteudo.Length, agora);
    }

    /// <summary>
    /// Muda o tipo, o título, a data ou a visibilidade. O ficheiro não se troca: um
    /// documento novo é outro documento.
    /// </summary>
    public void Alterar(TipoDeDocumento tipo, string titulo, DateOnly data, bool visivelAosCondominos)
    {
        // On a new document this compares against the CondominioId just set by the constructor, so
        // it always passes there. It matters when a later change picks a type.
        if (tipo.CondominioId != CondominioId)
        {
            throw new InvalidOperationException("Esse tipo de documento é de outro condomínio.");
        }

        if (string.IsNullOrWhiteSpace(titulo))
        {
            throw new ArgumentException("O documento precisa de título.", nameof(titulo));
        }

        var tituloLimpo = titulo.Trim();
        if (tituloLimpo.Length > TamanhoDoTitulo)
        {
            throw new ArgumentException($"O título tem no máximo {TamanhoDoTitulo} caracteres.", nameof(titulo));
        }

        TipoId = tipo.Id;
        Titulo = tituloLimpo;
        Data = data;
        VisivelAosCondominos = visivelAosCondominos;
    }

    /// <summary>
    /// Os ficheiros que o documento aceita: PDF, ou uma imagem (JPEG ou PNG), pelo que
    /// traz escrito dentro. Um ficheiro que não parece nada disto não passa.
    /// </summary>
    private static (string TipoDeConteudo, string Extensao)? Reconhecer(byte[] conteudo)
    {
        // Each check tests the length first, so a short file is rejected instead of being indexed
        // past its end.
        if (conteudo.Length >= 4 && conteudo[0] == 0x25 && conteudo[1] == 0x50
                                 && conteudo[2] == 0x44 && conteudo[3] == 0x46)
        {
            return ("application/pdf", ".pdf");
        }

        if (conteudo.Length >= 3 && conteudo[0] == 0xFF && conteudo[1] == 0xD8 && conteudo[2] == 0xFF)
        {
            return ("image/jpeg", ".jpg");
        }

        bool png = conteudo.Length >= 8
                && conteudo[0] == 0x89 && conteudo[1] == 0x50 && conteudo[2] == 0x4E && conteudo[3] == 0x47
                && conteudo[4] == 0x0D && conteudo[5] == 0x0A && conteudo[6] == 0x1A && conteudo[7] == 0x0A;

        return png ? ("image/png", ".png") : null;
    }

    /// <summary>
    /// Tira ao nome o caminho de onde veio, os caracteres que um sistema de ficheiros
    /// rejeita e a extensão que trazia, e junta-lhe a do conteúdo reconhecido.
    /// </summary>
    private static string NomeLimpo(string nome, string extensao)
    {
        // Both kinds of separator are treated alike, so a name from a Windows or a Unix client
        // loses its whole path.
        var semCaminho = nome.Replace('\\', '/');
        semCaminho = semCaminho[(semCaminho.LastIndexOf('/') + 1)..];

        // Only the last extension is dropped: "a.tar.pdf" keeps the root "a.tar" and then gets the
        // recognised extension.
        var ultimoPonto = semCaminho.LastIndexOf('.');
        var raiz = ultimoPonto < 0 ? semCaminho : semCaminho[..ultimoPonto];

        var raizLimpa = new string(raiz.Select(c =>
                CaracteresProibidos.Contains(c) || char.IsControl(c) ? '_' : c)
            .ToArray()).Trim();

        // A name made only of a path, spaces or a bare extension would otherwise leave an empty
        // root.
        if (raizLimpa.Length == 0)
        {
            raizLimpa = "documento";
        }

        // The root is cut so that root plus extension fit in 255 characters. With ".pdf" the root
        // can have up to 251 characters.
        var coube = TamanhoDoNomeDoFicheiro - extensao.Length;
        var raizSaneada = raizLimpa.Length > coube ? raizLimpa[..coube] : raizLimpa;

        return raizSaneada + extensao;
    }
}
