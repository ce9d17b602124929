using System.Threading.Tasks;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// Onde se guarda a sessão do perfil para que a aplicação não peça
/// palavra-passe logo a seguir ao reinício.
/// </summary>
/// <seealso cref="SessaoGuardada"/>
/// <seealso cref="EstadoDeSessao"/>
public interface IArmazemDeSessao
{
    /// <summary>Lê a sessão guardada, ou <c>null</c> quando não há nenhuma.</summary>
    Task<SessaoGuardada?> LerAsync();

    /// <summary>Guarda a sessão, esquecendo a que já lá estava.</summary>
    Task GuardarAsync(SessaoGuardada sessao);

    /// <summary>Esquece-a: ao terminar a sessão ou ao falhar a reposição.</summary>
    Task LimparAsync();
}
