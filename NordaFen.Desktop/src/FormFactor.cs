using System.Runtime.InteropServices;
using NordaFen.Shared.Servicos;

namespace NordaFen.Desktop;

/// <summary>A linha do fim da página inicial: a janela de secretaria e o sistema em que corre.</summary>
public sealed class FormFactor : IFormFactor
{
    public string GetFormFactor() => "Secretaria";

    public string GetPlatform() => RuntimeInformation.OSDescription;
}
