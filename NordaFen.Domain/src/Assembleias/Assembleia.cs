using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

namespace NordaFen.Domain.Assembleias;

/// <summary>
/// Uma assembleia de condóminos, com a sua <b>ordem de trabalhos</b>, a <b>chamada</b> a votos e o
/// <b>resultado</b> de cada ponto.
///
/// <para><b>Tem de estar convocada com pelo menos dez dias de antecedência</b> (art. 1432.º, n.º 1) — a regra vive aqui.</para>
///
/// <para>Só os presentes votam, e os votos <b>valem permilagem, não pessoas</b>: cada condómino vota tanto quanto
/// pesa a sua fracção (art. 1430.º, n.º 2). Há, por isso, <b>uma</b> votação por ponto da ordem de trabalhos.</para>
/// </summary>
public sealed class Assembleia : Entidade, IDeCondominio
{
    /// <summary>
    /// Measured in whole calendar days between the notice date and the meeting date, so notice on
    /// the 1st for a meeting on the 11th gives exactly 10 and passes.
    /// </summary>
    public const int DiasMinimosDeAntecedencia = 10;

    private readonly List<PontoDaOrdemDeTrabalhos> _pontos = [];
    private readonly List<Presenca> _presencas = [];
    /// <summary>
    /// Holds at most one deliberation per agenda point; Deliberar enforces this.
    /// </summary>
    private readonly List<Deliberacao> _deliberacoes = [];

    private Assembleia() { }

    private Assembleia(Guid condominioId, TipoDeAssembleia tipo, DateOnly data, TimeOnly hora,
        string local, DateOnly dataDaConvocatoria)
    {
        if (string.IsNullOrWhiteSpace(local))
            throw new ArgumentException("O local da assembleia é obrigatório.", nameof(local));

        // DayNumber difference ignores the meeting time; a notice dated after the meeting gives a
        // negative number and is rejected.
        var antecedencia = data.DayNumber - dataDaConvocatoria.DayNumber;
        if (antecedencia < DiasMinimosDeAntecedencia)
            throw new ArgumentException(
                $"A convocatória tem de sair com pelo menos {DiasMinimosDeAntecedencia} dias de " +
                $"antecedência (art. 1432.º/1 do Código Civil). Saiu com {antecedencia}.",
                nameof(dataDaConvocatoria));

        CondominioId = condominioId;
        Tipo = tipo;
        Data = data;
        Hora = hora;
        Local = local.Trim();
        DataDaConvocatoria = dataDaConvocatoria;
        Estado = EstadoDaAssembleia.Convocada;
    }

    public Guid CondominioId { get; private set; }
    public TipoDeAssembleia Tipo { get; private set; }
    public DateOnly Data { get; private set; }
    public TimeOnly Hora { get; private set; }
    public string Local { get; private set; } = null!;
    public DateOnly DataDaConvocatoria { get; private set; }
    public EstadoDaAssembleia Estado { get; private set; }

    /// <summary>Quórum alcançado em <b>primeira</b> ou em <b>segunda</b> convocação.</summary>
    public Convocacao? ConvocacaoUtilizada { get; private set; }

    public IReadOnlyList<PontoDaOrdemDeTrabalhos> Pontos => _pontos;
    public IReadOnlyList<Presenca> Presencas => _presencas;
    public IReadOnlyList<Deliberacao> Deliberacoes => _deliberacoes;

    /// <summary>Realizada em primeira ou em segunda convocação, com quórum.</summary>
    public bool Realizada => Estado == EstadoDaAssembleia.Realizada;

    /// <summary>
    /// Sums per-mille weights, not heads; with no presences it is zero and neither call reaches
    /// quorum.
    /// </summary>
    public decimal PermilagemPresente => _presencas.Sum(p => p.Permilagem.Valor);

    /// <summary>
    /// <b>Há quórum?</b> Estão presentes <b>mais de metade do valor total do prédio</b> — o quórum da
    /// <b>primeira</b> convocação — ou, <b>em segunda convocação, pelo menos um quarto</b>
    /// — este, o que faz andar o condomínio que tem falhas: sem este número, uma assembleia que falhe a primeira
    /// ficaria a falhar todas as outras.
    /// </summary>
    public bool TemQuorum(Convocacao convocacao) => convocacao switch
    {
        Convocacao.Primeira => PermilagemPresente > QuorumEmPrimeiraConvocacao,   // "mais de metade" — 500,0001 passa e 500 não
        Convocacao.Segunda => PermilagemPresente >= QuorumEmSegundaConvocacao,   // "pelo menos um quarto" — 250 basta
        _ => false
    };

    /// <summary>O quórum da primeira convocação — mais de metade das 1.000 permilagens do prédio.</summary>
    public const decimal QuorumEmPrimeiraConvocacao = 500m;

    /// <summary>O quórum da segunda convocação — pelo menos um quarto das 1.000 permilagens do prédio.</summary>
    public const decimal QuorumEmSegundaConvocacao = 250m;

    // ---------------------------------------------------------------------- comportamento

    public static Assembleia Convocar(Condominio condominio, TipoDeAssembleia tipo, DateOnly data,
        TimeOnly hora, string local, DateOnly dataDaConvocatoria) =>
        new(condominio.Id, tipo, data, hora, local, dataDaConvocatoria);

    public PontoDaOrdemDeTrabalhos AcrescentarPonto(string assunto,
        TipoDeMaioria maioriaExigida = TipoDeMaioria.Simples)
    {
        GarantirQueEstaConvocada("acrescentar pontos à ordem de trabalhos");
        // Points are numbered from 1 in insertion order, and points are never removed, so numbers
        // stay consecutive.
        var ponto = new PontoDaOrdemDeTrabalhos(Id, _pontos.Count + 1, assunto, maioriaExigida);
        _pontos.Add(ponto);
        return ponto;
    }

    public Presenca RegistarPresenca(Fracao fracao, bool porProcuracao = false)
    {
        GarantirQueEstaConvocada("registar presenças");

        // A unit from another condominium would add weight that does not belong to this building's
        // 1,000 per mille.
        if (fracao.CondominioId != CondominioId)
            throw new InvalidOperationException("A fracção não é deste condomínio.");

        // Uma fracção só pode estar presente uma vez.
        if (_presencas.Any(p => p.FracaoId == fracao.Id))
            throw new InvalidOperationException(
                $"A fracção {fracao.Designacao} já está registada como presente.");

        // The presence stores the unit's weight, and votes read their weight from it rather than
        // from the unit.
        var presenca = new Presenca(Id, fracao, porProcuracao);
        _presencas.Add(presenca);
        return presenca;
    }

    /// <summary>
    /// Only allowed while convoked; once held, the attendance that gave quorum and weighted the
    /// votes is fixed.
    /// </summary>
    public void RetirarPresenca(Guid fracaoId)
    {
        GarantirQueEstaConvocada("retirar presenças");
        var presenca = _presencas.SingleOrDefault(p => p.FracaoId == fracaoId)
            ?? throw new InvalidOperationException("Essa fracção não está registada como presente.");

        _presencas.Remove(presenca);
    }

    /// <summary>
    /// Marca a assembleia como realizada, com a convocatória que reuniu o quórum.
    /// <para>Quórum em <b>primeira convocação</b>: estão presentes <b>mais de metade</b> do valor total do prédio.</para>
    /// <para>Em <b>segunda convocação</b>, pelo menos um quarto.</para>
    /// </summary>
    public void Realizar(Convocacao convocacao)
    {
        // Fails once held or annulled, so a meeting cannot be held twice or switch the call that
        // gave it quorum.
        GarantirQueEstaConvocada("realizar a assembleia");

        // A meeting with no agenda would have nothing to deliberate, so it is refused before
        // quorum is checked.
        if (_pontos.Count == 0)
            throw new InvalidOperationException("Não se realiza uma assembleia sem ordem de trabalhos.");

        if (!TemQuorum(convocacao))
        {
            // The required amount in the message follows the same call that TemQuorum was asked
            // about.
            var exigido = convocacao == Convocacao.Primeira ? $"mais de {QuorumEmPrimeiraConvocacao:0.###}" : $"pelo menos {QuorumEmSegundaConvocacao:0.###}";
            throw new InvalidOperationException(
                $"Sem quórum em {convocacao.ToString().ToLowerInvariant()} convocação: " +
                $"estão presentes {PermilagemPresente:0.####} ‰ e são precisos {exigido} ‰.");
        }

        // State and call are set only after every check passes, so a failed attempt leaves the
        // meeting convoked.
        Estado = EstadoDaAssembleia.Realizada;
        ConvocacaoUtilizada = convocacao;
    }

    /// <summary>
    /// Abre a <b>deliberação</b> de um ponto da ordem de trabalhos: um texto e a maioria que o ponto exige
    /// (art. 1432.º, n.º 3). Cada ponto tem a sua.
    /// </summary>
    public Deliberacao Deliberar(Guid pontoId, string texto)
    {
        // Deliberations need the quorum recorded by Realizar, so none can open while convoked or
        // annulled.
        if (!Realizada)
            throw new InvalidOperationException("Só se delibera depois de a assembleia estar realizada.");

        var ponto = _pontos.SingleOrDefault(p => p.Id == pontoId)
            ?? throw new InvalidOperationException("Esse ponto não está na ordem de trabalhos.");

        // A second deliberation on the same point could produce a conflicting result, so only one
        // is allowed.
        if (_deliberacoes.Any(d => d.PontoId == pontoId))
            throw new InvalidOperationException($"O ponto {ponto.Numero} já foi deliberado.");

        var deliberacao = new Deliberacao(Id, ponto, texto);
        _deliberacoes.Add(deliberacao);
        return deliberacao;
    }

    /// <summary>
    /// Regista o voto de uma fracção <b>presente</b>, com o peso da sua permilagem.
    /// <para>Cada condómino vota tanto quanto pesa a sua fracção — não é «uma pessoa um voto».</para>
    /// </summary>
    public Voto Votar(Guid deliberacaoId, Guid fracaoId, SentidoDoVoto sentido)
    {
        // Voting needs no state check because deliberations only exist once the meeting has been
        // held.
        var deliberacao = _deliberacoes.SingleOrDefault(d => d.Id == deliberacaoId)
            ?? throw new InvalidOperationException("Essa deliberação não é desta assembleia.");

        // O voto só entra por uma fracção presente.
        var presenca = _presencas.SingleOrDefault(p => p.FracaoId == fracaoId)
            ?? throw new InvalidOperationException("Essa fracção não está presente e não pode votar.");

        return deliberacao.Votar(presenca, sentido);
    }

    public void Anular()
    {
        // Only a meeting not yet held can be annulled; annulling again is allowed and changes
        // nothing.
        if (Realizada)
            throw new InvalidOperationException("Uma assembleia já realizada não se anula: as deliberações produziram efeitos.");

        Estado = EstadoDaAssembleia.Anulada;
    }

    private void GarantirQueEstaConvocada(string accao)
    {
        // Both Realizada and Anulada block every change to agenda and attendance.
        if (Estado != EstadoDaAssembleia.Convocada)
            throw new InvalidOperationException(
                $"A assembleia está {Estado.ToString().ToLowerInvariant()} e já não se pode {accao}.");
    }
}
