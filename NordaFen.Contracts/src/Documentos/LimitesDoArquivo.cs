/*
 * Upload limits: a byte-size ceiling and comma-separated accepted extensions and MIME types.
 */
namespace NordaFen.Contracts.Documentos;

public static class LimitesDoArquivo
{
    /// <summary>
    /// 20 * 1024 * 1024 = 20,971,520 bytes.
    /// </summary>
    public const long TamanhoMaximo = 20 * 1024 * 1024;

    public const string Aceites = ".pdf,.jpg,.jpeg,.png,application/pdf,image/jpeg,image/png";
}
