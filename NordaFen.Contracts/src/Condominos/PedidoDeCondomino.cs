/*
 * Immutable value grouping the Nome, Contacto, Email, Nif and Iban strings.
 */
namespace NordaFen.Contracts.Condominos;

public sealed record PedidoDeCondomino(
    string Nome,
    string Contacto,
    string Email,
    string Nif,
    string Iban);
