namespace NordaFen.Domain.Despesas;

/// <summary>
/// A assembleia que autorizou uma obra: o número da acta e a data em que os condóminos a
/// aprovaram. É o que permite que o dinheiro do fundo de reserva saia — o fundo só se gasta
/// em obras autorizadas, nunca em despesas de exploração.
/// </summary>
public sealed record AutorizacaoDeObra(string NumeroDaActa, DateOnly DataDaActa);
