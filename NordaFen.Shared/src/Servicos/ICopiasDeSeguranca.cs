using System.Threading.Tasks;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// As cópias de segurança: o estado, fazer uma, escolher uma, ver o que
/// contém e repô-la.
/// </summary>
/// <remarks>
/// Falam em caminhos, não em ficheiros.
/// </remarks>
public interface ICopiasDeSeguranca
{
    /// <summary>O estado das cópias.</summary>
    Task<EstadoDasCopias> EstadoAsync();

    /// <summary>
    /// Faz e regista uma cópia de <i>todas</i> as condições. Devolve o
    /// caminho.
    /// </summary>
    Task<string> FazerAsync();

    /// <summary>
    /// O utilizador escolhe a cópia a repor; devolve o caminho dela.
    /// </summary>
    Task<string> EscolherAsync();

    /// <summary>O que está numa cópia, sem a repor.</summary>
    Task<ConteudoDaCopia> VerAsync(string caminho);

    /// <summary>
    /// Repõe a cópia que está em <paramref name="caminho"/>, substituindo os
    /// dados atuais.
    /// </summary>
    Task ReporAsync(string caminho);
}
