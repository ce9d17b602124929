using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

namespace NordaFen.Domain.Condominos;

/// <summary>
/// O condómino de um condomínio e os seus dados — nome, contacto, NIF, IBAN, e-mail.
/// </summary>
public sealed class Condomino : Entidade, IDeCondominio
{
    // Construtor vazio para o EF materializar.
    private Condomino() { }

    private Condomino(Guid condominioId)
    {
        CondominioId = condominioId;
    }

    public Guid CondominioId { get; private set; }
    public string Nome { get; private set; } = null!;
    public string? Contacto { get; private set; }
    public string? Email { get; private set; }
    public Nif? Nif { get; private set; }
    public Iban? Iban { get; private set; }

    /// <summary>Cria o condómino; <paramref name="nome"/> obrigatório; <paramref name="email"/> validado quando é dado.</summary>
    public static Condomino Registar(Guid condominioId, string nome, string? contacto, string? email, Nif? nif, Iban? iban)
    {
        var condomino = new Condomino(condominioId);
        // Registar goes through Alterar so a new condómino passes the same validation and trimming
        // as an edit.
        condomino.Alterar(nome, contacto, email, nif, iban);
        return condomino;
    }

    /// <summary>Altera os dados do condómino; <paramref name="nome"/> obrigatório; <paramref name="email"/> validado quando é dado.</summary>
    public void Alterar(string nome, string? contacto, string? email, Nif? nif, Iban? iban)
    {
        // Whitespace-only names are rejected; valid names are stored trimmed.
        Nome = string.IsNullOrWhiteSpace(nome)
            ? throw new ArgumentException("O condómino tem de ter nome.", nameof(nome))
            : nome.Trim();
        Contacto = Opcional(contacto);
        // An invalid e-mail throws after Nome and Contacto were already assigned, which leaves the
        // instance partly changed.
        Email = EmailValido(email);
        Nif = nif;
        Iban = iban;
    }

    /// <summary>O e-mail normalizado, ou null quando não é dado.</summary>
    /// <remarks>
    /// Validação leve: o formato de um endereço e um domínio com ponto — não confirma que a caixa
    /// existe.
    /// </remarks>
    private static string? EmailValido(string? email)
    {
        var valor = Opcional(email);
        if (valor == null) return null;
        // The parsed address must equal the input, which rejects forms like a display name with
        // the address in angle brackets; the host must contain a dot, so "ana@localhost" fails.
        if (!System.Net.Mail.MailAddress.TryCreate(valor, out var endereco)
            || endereco.Address != valor || !endereco.Host.Contains('.'))
        {
            throw new ArgumentException($"'{valor}' não é um endereço de correio válido.", nameof(email));
        }
        return valor;
    }

    /// <summary>
    /// Blank or whitespace-only input becomes null rather than an empty string; other values are
    /// trimmed.
    /// </summary>
    private static string? Opcional(string? valor) =>
        string.IsNullOrWhiteSpace(valor) ? null : valor.Trim();
}
