using System.Linq;
using System.Numerics;

namespace NordaFen.Domain.Comum;

/// <summary>
/// IBAN: International Bank Account Number. Entre 15 e 34 caracteres; a validade confirma-se
/// pelo módulo 97 do número rearranjado.
/// </summary>
public readonly record struct Iban : IEquatable<Iban>
{
    private readonly string valor;

    private Iban(string valor) => this.valor = valor;

    /// <summary>Valor normalizado: maiúsculas e sem espaços.</summary>
    public string Valor => valor;
    /// <summary>
    /// Safe to slice because every IBAN built through TentarCriar has at least 15 characters.
    /// </summary>
    public string Pais => Valor[..2];

    public override string ToString() => Formatado;

    /// <summary>Para apresentação: grupos de quatro caracteres.</summary>
    public string Formatado
    {
        get
        {
            var v = Valor;
            // Splits the value into groups of four, with a shorter last group. For example, 25
            // characters give 7 groups, the last one a single character.
            return string.Join(' ', Enumerable.Range(0, (v.Length + 3) / 4)
                .Select(i => v.Substring(i * 4, Math.Min(4, v.Length - i * 4))));
        }
    }

    public static Iban Criar(string valor)
    {
        if (!TentarCriar(valor, out var iban))
        {
            throw new ArgumentException($"'{valor}' não é um IBAN válido.", nameof(valor));
        }

        return iban;
    }

    public static bool TentarCriar(string? valor, out Iban iban)
    {
        iban = default;
        if (string.IsNullOrWhiteSpace(valor))
        {
            return false;
        }

        // Removes all whitespace and uppercases before any check, so "pt50 0002..." and
        // "PT500002..." normalize to the same value.
        var normalizado = new string(valor.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();

        if (normalizado.Length is < 15 or > 34 || !normalizado.All(char.IsAsciiLetterOrDigit))
        {
            return false;
        }

        // duas letras do país e depois dois algarismos de controlo
        if (!char.IsAsciiLetterUpper(normalizado[0]) || !char.IsAsciiLetterUpper(normalizado[1]) ||
            !char.IsAsciiDigit(normalizado[2]) || !char.IsAsciiDigit(normalizado[3]))
        {
            return false;
        }

        // The check digits are valid only when the remainder is exactly 1.
        if (RestoModulo97(normalizado) != 1)
        {
            return false;
        }

        iban = new Iban(normalizado);
        return true;
    }

    /// <summary>Move os quatro primeiros caracteres para o fim, troca as letras por números (A=10) e calcula o resto da divisão por 97.</summary>
    private static int RestoModulo97(string iban)
    {
        // Moves the country code and check digits to the end before converting.
        var rearranjado = iban[4..] + iban[..4];
        var digitos = new System.Text.StringBuilder(rearranjado.Length * 2);
        foreach (var c in rearranjado)
        {
            if (char.IsAsciiDigit(c))
            {
                digitos.Append(c);
            }
            else
            {
                // Only uppercase letters reach this point, so A becomes 10 and Z becomes 35, each
                // appended as two digits.
                digitos.Append(c - 'A' + 10);
            }
        }

        // The digit string can be up to about 68 digits long, beyond any fixed-width integer, so
        // BigInteger is used.
        return (int)(BigInteger.Parse(digitos.ToString()) % 97);
    }
}
