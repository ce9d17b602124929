using Microsoft.AspNetCore.DataProtection;

namespace NordaFen.Desktop;

/// <summary>
/// Protege os segredos guardados na pasta de dados (o token de renovação da sessão, a senha do
/// email) com a Data Protection do ASP.NET, com as chaves na própria pasta.
/// </summary>
public sealed class Protecao
{
    private readonly IDataProtector _protector;

    public Protecao(PastaDeDados dados)
    {
        _protector = DataProtectionProvider.Create(new DirectoryInfo(dados.Chaves))
            .CreateProtector("NordaFen.Desktop");
    }

    public string Proteger(string texto) => _protector.Protect(texto);

    /// <summary>Lança CryptographicException quando o texto foi mexido ou não é daqui.</summary>
    public string Desproteger(string protegido) => _protector.Unprotect(protegido);
}
