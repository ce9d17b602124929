namespace NordaFen.Application.Comum;

/// <summary>
/// Quem está a chamar, sem o domínio depender do ASP.NET, dos tokens nem dos cookies.
/// </summary>
public interface IUtilizadorAtual
{
    /// <summary>
    /// The id of the person calling. The domain reads it without knowing how it was obtained.
    /// </summary>
    Guid Id { get; }
}
