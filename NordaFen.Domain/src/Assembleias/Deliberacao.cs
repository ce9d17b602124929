using NordaFen.Domain.Comum;

namespace NordaFen.Domain.Assembleias;

/// <summary>
/// Uma deliberação — <b>uma por ponto da ordem de trabalhos</b>. Recebe os votos dos presentes e
/// apura, pela maioria que aquele ponto exige, se <b>foi aprovada</b> (art. 1432.º, n.º 3).
/// </summary>
public sealed class Deliberacao : Entidade
{
    /// <summary>
    /// Votes are only added through Votar, which rejects a second vote from the same unit, so each
    /// unit counts once in the sums.
    /// </summary>
    private readonly List<Voto> _votos = [];

    private Deliberacao() { }

    /// <summary>
    /// The point's number and required majority are copied here, so later changes to the point do
    /// not alter how this deliberation is tallied.
    /// </summary>
    internal Deliberacao(Guid assembleiaId, PontoDaOrdemDeTrabalhos ponto, string texto)
    {
        if (string.IsNullOrWhiteSpace(texto))
            throw new ArgumentException("O texto da deliberação é obrigatório.", nameof(texto));

        AssembleiaId = assembleiaId;
        PontoId = ponto.Id;
        NumeroDoPonto = ponto.Numero;
        MaioriaExigida = ponto.MaioriaExigida;
        Texto = texto.Trim();
    }

    public Guid AssembleiaId { get; private set; }
    public Guid PontoId { get; private set; }

    /// <summary>O número do ponto a que esta deliberação responde, para a ordem de trabalhos sair sem contas.</summary>
    public int NumeroDoPonto { get; private set; }
    public TipoDeMaioria MaioriaExigida { get; private set; }
    public string Texto { get; private set; } = null!;

    public IReadOnlyList<Voto> Votos => _votos;

    // ---------------------------------------------------------------------- apuramento

    /// <summary>Quanto pesam, em permilagem, os votos a favor.</summary>
    public decimal AFavor => Somar(SentidoDoVoto.AFavor);

    /// <summary>Quanto pesam, em permilagem, os votos contra.</summary>
    public decimal Contra => Somar(SentidoDoVoto.Contra);

    /// <summary>Quanto pesam as abstenções.</summary>
    public decimal Abstencao => Somar(SentidoDoVoto.Abstencao);

    /// <summary>O que foi efectivamente votado. As abstenções contam como votadas.</summary>
    public decimal Votada => AFavor + Contra + Abstencao;

    /// <summary>Foi aprovada?</summary>
    public bool Aprovada => MaioriaExigida switch
    {
        TipoDeMaioria.Simples => AFavor > Contra && AFavor > 0m,
        TipoDeMaioria.DoisTercos => AFavor >= DoisTercosDoTotal,
        TipoDeMaioria.Unanimidade => AFavor == Permilagem.TotalDoCondominio,
        _ => false
    };

    /// <summary>⅔ do total, arredondado a duas casas decimais.</summary>
    public static decimal DoisTercosDoTotal =>
        decimal.Round(Permilagem.TotalDoCondominio * 2m / 3m, 2,
            MidpointRounding.ToEven);

    // ---------------------------------------------------------------------- comportamento

    internal Voto Votar(Presenca presenca, SentidoDoVoto sentido)
    {
        if (_votos.Any(v => v.FracaoId == presenca.FracaoId))
            throw new InvalidOperationException(
                $"A fracção {presenca.Designacao} já votou nesta deliberação.");

        // The vote takes the unit's per-mille weight from the presence, so its weight is the share
        // held when attendance was recorded.
        var voto = new Voto(Id, presenca, sentido);
        _votos.Add(voto);
        return voto;
    }

    /// <summary>
    /// With no votes every sum is zero, so a simple majority fails because it also requires more
    /// than zero in favour.
    /// </summary>
    private decimal Somar(SentidoDoVoto sentido) =>
        _votos.Where(v => v.Sentido == sentido).Sum(v => v.Permilagem.Valor);
}
