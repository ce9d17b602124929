/*
 * Holds a condominium's supplier record: a required name, an optional tax number, email and phone,
 * and an active flag. Registar creates the supplier as active. Alterar replaces all editable
 * fields in one call. Both paths pass the name through NomeValido and the contact fields through
 * Opcional, so stored text is always trimmed. Desactivar and Reactivar only flip the flag.
 */
namespace NordaFen.Domain.Despesas;

using NordaFen.Domain.Comum;

/// <summary>
/// A quem o condomínio paga: a empresa ou o profissional independente que lhe presta
/// serviços.
/// </summary>
public sealed class Fornecedor : Entidade, IDeCondominio
{
    private Fornecedor()
    {
    }

    private Fornecedor(Guid condominioId, string nome, Nif? nif, string? email, string? telefone)
    {
        CondominioId = condominioId;
        Nome = NomeValido(nome);
        Nif = nif;
        Email = Opcional(email);
        Telefone = Opcional(telefone);
        Activo = true;
    }

    public Guid CondominioId { get; private set; }

    public string Nome { get; private set; } = default!;

    /// <summary>O NIF do fornecedor.</summary>
    public Nif? Nif { get; private set; }

    public string? Email { get; private set; }

    public string? Telefone { get; private set; }

    /// <summary>Inactivo: deixa de aparecer ao lançar despesas, mas o histórico mantém-se.</summary>
    public bool Activo { get; private set; }

    public static Fornecedor Registar(
        Guid condominioId,
        string nome,
        Nif? nif = null,
        string? email = null,
        string? telefone = null) =>
        new(condominioId, nome, nif, email, telefone);

    /// <summary>
    /// Every argument overwrites the stored value, so passing null for nif, email or telefone
    /// clears it rather than keeping the old one.
    /// </summary>
    public void Alterar(string nome, Nif? nif, string? email, string? telefone)
    {
        Nome = NomeValido(nome);
        Nif = nif;
        Email = Opcional(email);
        Telefone = Opcional(telefone);
    }

    public void Desactivar() => Activo = false;

    public void Reactivar() => Activo = true;

    /// <summary>
    /// Names that are null, empty or only spaces throw, so "  " fails while " Acme " becomes
    /// "Acme".
    /// </summary>
    private static string NomeValido(string nome)
    {
        if (string.IsNullOrWhiteSpace(nome))
        {
            throw new ArgumentException("O fornecedor tem de ter nome.", nameof(nome));
        }

        return nome.Trim();
    }

    /// <summary>
    /// Blank input is stored as null instead of an empty string, so "   " becomes null.
    /// </summary>
    private static string? Opcional(string? valor) => string.IsNullOrWhiteSpace(valor) ? null : valor.Trim();
}
