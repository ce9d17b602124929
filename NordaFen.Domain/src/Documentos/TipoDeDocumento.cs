namespace NordaFen.Domain.Documentos;

using NordaFen.Domain.Comum;

/// <summary>
/// A caixinha em que se arquiva: "Actas", "Orçamentos", "Facturas" — e os que o
/// administrador acrescentar. Cada condomínio tem os seus e nasce com os de origem.
/// </summary>
public sealed class TipoDeDocumento : Entidade, IDeCondominio
{
    public const int TamanhoDoNome = 80;

    /// <summary>
    /// Os tipos com que cada condomínio começa.
    /// </summary>
    public static IReadOnlyList<string> NomesDeOrigem { get; } =
    [
        "Acta",
        "Regulamento",
        "Apólice de seguro",
        "Contrato",
        "Orçamento",
        "Outro",
    ];

    private TipoDeDocumento()
    {
    }

    public TipoDeDocumento(Guid condominioId, string nome)
    {
        CondominioId = condominioId;
        // The constructor goes through Renomear so the name rules hold from creation onwards as
        // well.
        Renomear(nome);
    }

    public Guid CondominioId { get; private set; }

    public string Nome { get; private set; } = default!;

    /// <summary>
    /// Um tipo de cada um dos de origem, para povoar o condomínio acabado de criar.
    /// </summary>
    public static IReadOnlyList<TipoDeDocumento> DeOrigem(Guid condominioId) =>
        NomesDeOrigem.Select(nome => new TipoDeDocumento(condominioId, nome)).ToList();

    public void Renomear(string nome)
    {
        if (string.IsNullOrWhiteSpace(nome))
        {
            throw new ArgumentException("O tipo de documento precisa de nome.", nameof(nome));
        }

        var nomeLimpo = nome.Trim();
        // The check runs after trimming, so surrounding spaces don't count towards the 80
        // characters.
        if (nomeLimpo.Length > TamanhoDoNome)
        {
            throw new ArgumentException($"O nome do tipo tem no máximo {TamanhoDoNome} caracteres.", nameof(nome));
        }

        Nome = nomeLimpo;
    }
}
