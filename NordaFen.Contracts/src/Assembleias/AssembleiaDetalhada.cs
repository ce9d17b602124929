/*
 * Immutable records carry assembly data to readers, with no logic of their own; the detailed view
 * nests presences and deliberations, and each deliberation nests its recorded votes.
 */
namespace NordaFen.Contracts.Assembleias;

/// <summary>
/// One entry per attending fraction, carrying its per-mille weight and whether it attended by
/// proxy.
/// </summary>
public sealed record PresencaNaAssembleia(Guid FracaoId, string Fracao, decimal Permilagem, bool PorProcuracao);
public sealed record VotoRegistado(Guid FracaoId, string Fracao, decimal Permilagem, string Sentido);

/// <summary>
/// Vote totals and the approval flag are stored as given; nothing here checks them against Votos.
/// </summary>
public sealed record DeliberacaoDaAssembleia(
    Guid Id, Guid PontoId, int NumeroDoPonto, string Texto,
    string MaioriaExigida, decimal AFavor, decimal Contra, decimal Abstencao, bool Aprovada,
    IReadOnlyList<VotoRegistado> Votos);

/// <summary>Visão de leitura rica da assembleia: sessão + pontos + presenças + votos + deliberações calculadas.</summary>
public sealed record AssembleiaDetalhada(
    Guid Id, string Tipo, DateOnly Data, TimeOnly Hora, string Local, DateOnly DataDaConvocatoria,
    string Estado, string ConvocacaoUtilizada, decimal PermilagemPresente,
    bool TemQuorumEmPrimeira, bool TemQuorumEmSegunda,
    IReadOnlyList<PontoDaAssembleia> Pontos,
    IReadOnlyList<PresencaNaAssembleia> Presencas,
    IReadOnlyList<DeliberacaoDaAssembleia> Deliberacoes);
