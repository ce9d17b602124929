using NordaFen.Contracts.Portal;

namespace NordaFen.Contracts.Condominos;

/// Registar um condómino. As titularidades vêm embutidas, cada uma com a sua
/// data de início explícita (TitularidadeDoCondomino). A lista pode vir vazia —
/// um condómino pode ser só morador/arrendatário, sem qualquer tipo de
/// titularidade associada.
public sealed record CondominoRegistado(
    System.Guid Id,
    string Nome,
    string Contacto,
    string Email,
    string Nif,
    string Iban,
    bool Activo,
    System.Collections.Generic.IReadOnlyList<string> Fracoes, // Letra, p.ex. "R/C D"
    bool FoiTitular,
    System.Collections.Generic.IReadOnlyList<TitularidadeDoCondomino> Titularidades,
    // Opcional: criar o condómino já com o estado no portal. Omitido fica null.
    EstadoNoPortal? Portal = null);

/// Vínculo de titularidade de um condómino a uma fracção, com a data de
/// início.
public sealed record TitularidadeDoCondomino(
    System.Guid Id,
    System.Guid FracaoId,
    string Fracao, // Letra, p.ex. "1 ESQ"
    System.DateOnly Desde);

/// Pedido para marcar um condómino como titular a partir de uma data.
public sealed record PedidoDeTitular(
    System.Guid CondominoId,
    System.DateOnly Desde);

/// Correção da data de entrada de uma titularidade já existente.
public sealed record PedidoDeCorrecaoDeEntrada(
    System.DateOnly Desde);

/// O espelho disto é TitularidadeDoCondomino (quais fracções o condómino
/// tem).
public sealed record TitularidadeDaFracao(
    System.Guid Id,
    System.Guid CondominoId,
    string Condomino,
    System.DateOnly Desde,
    System.DateOnly? Ate);
