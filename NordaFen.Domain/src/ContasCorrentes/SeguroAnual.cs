using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

namespace NordaFen.Domain.ContasCorrentes;

/// <summary>
/// A emissão de um seguro na conta corrente: um encargo por fracção aderente, com anulação
/// enquanto nenhum estiver pago.
/// </summary>
/// <remarks>
/// Repartição por capital seguro sobre as fracções aderentes (<see cref="Fracao.AderenteAoSeguro"/>).
/// </remarks>
public sealed class SeguroAnual : Entidade, IDeCondominio
{
    // Construtor vazio para o EF materializar.
    private SeguroAnual() { }

    private SeguroAnual(Guid condominioId, int ano, decimal valorTotal,
                        DateOnly dataDeEmissao, DateOnly dataDeVencimento, int numeroDeEncargos)
    {
        CondominioId = condominioId;
        Ano = ano;
        ValorTotal = valorTotal;
        DataDeEmissao = dataDeEmissao;
        DataDeVencimento = dataDeVencimento;
        NumeroDeEncargos = numeroDeEncargos;
    }

    public Guid CondominioId { get; private set; }
    public int Ano { get; private set; }
    public decimal ValorTotal { get; private set; }    // prémio total
    public DateOnly DataDeEmissao { get; private set; }
    public DateOnly DataDeVencimento { get; private set; }
    public int NumeroDeEncargos { get; private set; }
    public bool Anulado { get; private set; }

    /// <summary>
    /// A parte de cada aderente do prémio — sem gravar nada, para simular antes de emitir.
    /// </summary>
    public static IReadOnlyList<ParcelaDoRateio> Repartir(Condominio condominio, decimal valorTotal)
    {
        var aderentes = condominio.Fracoes.Where(f => f.AderenteAoSeguro).ToList();
        // Checked before the premium so an empty list of aderentes reports the capital problem
        // first.
        if (aderentes.Count == 0)
            throw new InvalidOperationException("Nenhuma fracção tem capital seguro. Indique o capital de cada aderente nas fracções.");
        if (valorTotal <= 0m)
            throw new ArgumentOutOfRangeException(nameof(valorTotal), valorTotal, "O prémio tem de ser positivo.");

        // The premium is rounded to cents before the split, so the parcels are computed from a
        // value in cents.
        return RateioPorCapitalSeguro.Distribuir(aderentes, Math.Round(valorTotal, 2, MidpointRounding.ToEven));
    }

    /// <summary>
    /// Emite o seguro do ano: cria os encargos e o <see cref="SeguroAnual"/>. A persistência é do
    /// chamador.
    /// </summary>
    public static ResultadoDoSeguro Emitir(
        Condominio condominio,
        int ano,
        decimal valorTotal,
        DateOnly dataDeEmissao,
        DateOnly dataDeVencimento)
    {
        // The year goes into the description of every encargo, "Seguro 2024", so it is bounded
        // here before anything is created.
        if (ano < 2000 || ano > 2200)
            throw new ArgumentOutOfRangeException(nameof(ano), ano, "Ano fora do intervalo aceitável.");
        if (dataDeVencimento < dataDeEmissao)
            throw new ArgumentException(
                $"O vencimento ({dataDeVencimento:dd/MM/yyyy}) não pode ser anterior à emissão ({dataDeEmissao:dd/MM/yyyy}).",
                nameof(dataDeVencimento));

        // Repartir does its own checks on aderentes and on the premium, so Emitir relies on them.
        var repartidas = Repartir(condominio, valorTotal);

        var encargos = repartidas.Select(c => Encargo.Para(c.Fracao, TipoDeEncargo.Seguro, $"Seguro {ano}", c.Valor,
            dataDeEmissao, dataDeVencimento)).ToList();

        // ValorTotal is the sum of the parcels actually created, not the amount passed in.
        var seguro = new SeguroAnual(condominio.Id, ano,
            repartidas.Sum(c => c.Valor), dataDeEmissao, dataDeVencimento, encargos.Count);

        // Each encargo is linked to this seguro after it is built, which is what Anular later
        // checks through SeguroId.
        foreach (var encargo in encargos) encargo.PertenceAoSeguro(seguro);

        return new ResultadoDoSeguro(seguro, encargos);
    }

    /// <summary>
    /// Anula o seguro e os seus encargos, desde que nenhum esteja pago. Os encargos não são
    /// apagados; ficam como histórico anulado.
    /// </summary>
    public void Anular(IReadOnlyCollection<Encargo> encargos)
    {
        if (Anulado)
            throw new InvalidOperationException($"O seguro de {Ano} já está anulado.");
        // Any encargo of another seguro aborts the whole call before anything is changed.
        if (encargos.Any(e => e.SeguroId != Id))
            throw new InvalidOperationException("Há encargos que não são deste seguro.");

        // Any liquidated amount, however small, blocks the cancellation; nothing is cancelled when
        // one fracção has paid.
        var pagos = encargos.Where(e => e.ValorLiquidado > 0m).ToList();
        if (pagos.Count > 0)
            throw new InvalidOperationException(
                $"O seguro de {Ano} já foi pago, no todo ou em parte, por {pagos.Count} fracção(ões); não pode ser anulado.");

        // Encargos are cancelled before the seguro is marked, and only after every check has
        // passed, so a failed check leaves all untouched.
        foreach (var encargo in encargos) encargo.Anular();

        Anulado = true;
    }
}
