using System.Threading.Tasks;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// Faz descarregar um ficheiro do cliente: guarda os bytes com o nome
/// <c>nome</c> e o tipo <c>tipo</c>.
/// </summary>
public interface IDescarregador
{
    /// <summary>Faz descarregar os bytes como <paramref name="nome"/>.</summary>
    Task GuardarAsync(string nome, string tipo, byte[] conteudo);
}
