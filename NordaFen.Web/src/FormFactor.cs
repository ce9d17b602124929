using System.Runtime.InteropServices;
using NordaFen.Shared.Servicos;

namespace NordaFen.Web;

/// <summary>A linha do fim da página inicial: a versão web e o sistema do servidor em que corre.</summary>
public sealed class FormFactor : IFormFactor
{
    public string GetFormFactor() => "Web";

    public string GetPlatform() => RuntimeInformation.OSDescription;
}
