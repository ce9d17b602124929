namespace NordaFen.Desktop;

/// <summary>
/// Uma só aplicação aberta sobre a mesma pasta de dados: quem arranca prende um ficheiro da
/// pasta, e o bloqueio morre com o processo que o tem, mesmo que este caia.
/// </summary>
public sealed class InstanciaUnica : IDisposable
{
    private readonly FileStream _bloqueio;

    private InstanciaUnica(FileStream bloqueio) => _bloqueio = bloqueio;

    /// <summary>Prende a pasta; <c>null</c> quando outra instância já a tem.</summary>
    public static InstanciaUnica? Tomar()
    {
        var caminho = PastaDeDados.Bloqueio;
        Directory.CreateDirectory(Path.GetDirectoryName(caminho)!);
        try
        {
            return new InstanciaUnica(new FileStream(caminho, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
        }
        catch (IOException)
        {
            return null;
        }
    }

    public void Dispose() => _bloqueio.Dispose();
}
