using Photino.NET;

namespace NordaFen.Desktop;

/// <summary>
/// A janela da aplicação, para os serviços que precisam dela (os diálogos, o reinício). Só
/// existe depois da Build da janela, e é então que o arranque a põe aqui.
/// </summary>
public sealed class JanelaPrincipal
{
    public PhotinoWindow? Janela { get; set; }
}
