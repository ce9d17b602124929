/*
 * Immutable positional records that carry the data of assembly requests; being records, two
 * instances with equal field values compare as equal.
 */
namespace NordaFen.Contracts.Assembleias;

public sealed record PedidoDeConvocatoria(
    string Tipo,
    DateOnly Data,
    TimeOnly Hora,
    string Local,
    DateOnly DataDaConvocatoria);

public sealed record PedidoDePonto(
    string Assunto,
    string MaioriaExigida);

public sealed record PedidoDePresenca(
    Guid FracaoId,
    bool PorProcuracao);

public sealed record PedidoDeRealizacao(string Convocacao);

public sealed record PedidoDeDeliberacao(
    Guid PontoId,
    string Texto);

public sealed record PedidoDeVoto(
    Guid FracaoId,
    string Sentido);

/// <summary>
/// Adds an Id and a Numero to the Assunto and MaioriaExigida that PedidoDePonto carries.
/// </summary>
public sealed record PontoDaAssembleia(
    Guid Id,
    int Numero,
    string Assunto,
    string MaioriaExigida);
