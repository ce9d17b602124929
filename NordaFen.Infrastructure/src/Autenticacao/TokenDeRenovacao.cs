using System;
using System.Security.Cryptography;
using System.Text;

namespace NordaFen.Infrastructure.Autenticacao;

/// <summary>
/// Uma linha por sessão. Só o <i>resumo</i> do token é guardado — uma base de dados
/// furtada não permite personificar — e cada renovação o substitui. O condomínio e o papel da
/// sessão ficam também aqui, para a renovação retomar o mesmo contexto.
/// </summary>
public sealed class TokenDeRenovacao
{
    /// <summary>
    /// Private constructor: records come only from Criar or from loading by EF Core.
    /// </summary>
    private TokenDeRenovacao() { }

    public Guid Id { get; private set; }
    public Guid UtilizadorId { get; private set; }
    public Utilizador Utilizador { get; private set; } = default!;

    /// <summary>SHA-256 do token visível — 64 'hex'.</summary>
    public string Resumo { get; private set; } = default!;

    /// <summary>
    /// O condomínio activo na sessão e o papel com que o token foi emitido; <c>null</c> enquanto
    /// não se escolheu condomínio.
    /// </summary>
    public Guid? CondominioId { get; private set; }
    public string? Papel { get; private set; }

    public DateTimeOffset Criado { get; private set; }
    public DateTimeOffset Expira { get; private set; }

    /// <summary>Preenchido na substituição (logout, token usado ou varrida).</summary>
    public DateTimeOffset? Revogado { get; private set; }

    /// <summary>O token seguinte desta cadeia; <c>null</c> no logout.</summary>
    public Guid? SubstituidoPor { get; private set; }

    /// <summary>Válido para renovar: não revogado e dentro da validade.</summary>
    public bool Activo(DateTimeOffset agora) => Revogado is null && Expira > agora;

    /// <summary>Cria o registo com um token novo em 32 bytes 'random'.</summary>
    public static (TokenDeRenovacao Registo, string Valor) Criar(Guid utilizadorId, DateTimeOffset agora,
        TimeSpan validade, Guid? condominioId = null, string? papel = null)
    {
        // 32 random bytes in base64url give a 43-character value with no padding, safe to put in
        // URLs.
        var valor = Base64Url(RandomNumberGenerator.GetBytes(32));
        var registo = new TokenDeRenovacao
        {
            Id = Guid.CreateVersion7(),
            UtilizadorId = utilizadorId,
            Resumo = ResumoDe(valor),
            CondominioId = condominioId,
            Papel = papel,
            Criado = agora,
            Expira = agora.Add(validade),
        };
        return (registo, valor);
    }

    public void Revogar(DateTimeOffset agora, Guid? substituidoPor = null)
    {
        // "??=" keeps the first revocation date and successor; a later call never overwrites them.
        Revogado ??= agora;
        SubstituidoPor ??= substituidoPor;
    }

    /// <summary>Resumo SHA-256 do token, em 'hex' minúsculo.</summary>
    public static string ResumoDe(string valor) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(valor)));

    /// <summary>
    /// Base64url: the padding is removed and "+" and "/" become "-" and "_".
    /// </summary>
    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
