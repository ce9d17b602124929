using System.Linq;
using Microsoft.AspNetCore.Identity;

namespace NordaFen.Infrastructure.Autenticacao;

/// <summary>
/// As mensagens de validação do Identity, em português, na voz do programa; as que não se
/// conhecem ficam com a descrição original.
/// </summary>
public static class MensagensDoIdentity
{
    /// <summary>
    /// Mapping is by error code, not by description, so it does not depend on the Identity
    /// language.
    /// </summary>
    public static string Traduzir(IdentityError erro) => erro.Code switch
    {
        "PasswordTooShort" => "A palavra-passe tem de ter pelo menos 10 caracteres.",
        "PasswordRequiresDigit" => "Tem de ter pelo menos um algarismo.",
        "PasswordRequiresLower" => "Tem de ter pelo menos uma letra minúscula.",
        "PasswordRequiresUpper" => "Tem de ter pelo menos uma letra maiúscula.",
        "PasswordRequiresNonAlphanumeric" => "Tem de ter pelo menos um símbolo, como ! ou #.",
        "InvalidEmail" => "O endereço de correio não é válido.",
        // "InvalidUserName": o código do Identity para "o email tem caracteres que não aceitamos".
        "InvalidUserName" => "O endereço de correio não é válido.",
        _ => erro.Description
    };

    /// <summary>
    /// Distinct drops repeats, since InvalidEmail and InvalidUserName map to the same sentence and
    /// would otherwise appear twice.
    /// </summary>
    public static string Juntar(IdentityResult resultado) =>
        string.Join(" ", resultado.Errors.Select(Traduzir).Distinct());
}
