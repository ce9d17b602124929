namespace NordaFen.Shared.Servicos;

/// <summary>
/// A informação que a aplicação precisa da plataforma em que corre: o fator
/// de forma e o sistema.
/// </summary>
public interface IFormFactor
{
    /// <summary>O fator de forma do aparelho.</summary>
    string GetFormFactor();

    /// <summary>O sistema em que corre.</summary>
    string GetPlatform();
}
