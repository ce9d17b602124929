using System.Linq;

namespace NordaFen.Domain.Comum;

/// <summary>
/// NIF: número de identificação fiscal. Nove algarismos, o último é dígito de controlo (módulo 11).
/// O primeiro diz quem é o titular: 1/2/3 pessoa singular, 5/6/9 pessoa colectiva.
/// </summary>
public readonly record struct Nif : IEquatable<Nif>
{
    private readonly string valor;

    private Nif(string valor) => this.valor = valor;

    /// <summary>Os nove algarismos, sem espaços.</summary>
    public string Valor => valor;

    /// <summary>
    /// Numbers starting with 4, 7 or 8 are neither, so both properties can be false.
    /// </summary>
    public bool DePessoaSingular => Valor[0] is '1' or '2' or '3';
    public bool DePessoaColectiva => Valor[0] is '5' or '6' or '9';

    public override string ToString() => Valor.Length == 9
        ? $"{Valor[..3]} {Valor[3..6]} {Valor[6..]}"
        : Valor;

    /// <exception cref="ArgumentException">Quando o NIF não é válido.</exception>
    public static Nif Criar(string valor)
    {
        if (!TentarCriar(valor, out var nif))
        {
            throw new ArgumentException($"'{valor}' não é um NIF válido.", nameof(valor));
        }

        return nif;
    }

    public static bool TentarCriar(string? valor, out Nif nif)
    {
        nif = default;
        if (string.IsNullOrWhiteSpace(valor))
        {
            return false;
        }

        // Only whitespace is removed. Any other separator, such as a dash or dot, makes the length
        // or digit check fail.
        var apenasDigitos = new string(valor.Where(c => !char.IsWhiteSpace(c)).ToArray());
        if (apenasDigitos.Length != 9 || !apenasDigitos.All(char.IsAsciiDigit))
        {
            return false;
        }

        // The ninth digit must match the one computed from the first eight.
        if (DigitoDeControlo(apenasDigitos) != (apenasDigitos[8] - '0'))
        {
            return false;
        }

        nif = new Nif(apenasDigitos);
        return true;
    }

    /// <summary>Calcula o último algarismo a partir dos oito primeiros: (11 - resto de 11) e, se der ≥ 10, é 0.</summary>
    private static int DigitoDeControlo(string digitos)
    {
        var soma = 0;
        for (var i = 0; i < 8; i++)
        {
            // The weights run from 9 down to 2 over the first eight digits.
            soma += (digitos[i] - '0') * (9 - i);
        }

        var resto = soma % 11;
        // Remainders 0 and 1 both give 0, so the result is always 0 to 9. For example, a sum of
        // 100 gives remainder 1 and digit 0, while a sum of 101 gives remainder 2 and digit 9.
        return resto >= 2 ? 11 - resto : 0;
    }
}
