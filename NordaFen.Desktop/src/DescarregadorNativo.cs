using NordaFen.Shared.Servicos;

namespace NordaFen.Desktop;

/// <summary>
/// Guarda um ficheiro descarregado (PDFs de recibos, avisos e actas, documentos) onde se
/// escolher, pelo diálogo de gravar da janela.
/// </summary>
public sealed class DescarregadorNativo : IDescarregador
{
    private readonly JanelaPrincipal _janela;

    public DescarregadorNativo(JanelaPrincipal janela) => _janela = janela;

    /// <summary>
    /// Cancelar o diálogo não grava nada nem diz nada. Uma falha a escrever chega à página como
    /// ErroDaApi, o único erro que quem chama mostra.
    /// </summary>
    public async Task GuardarAsync(string nome, string tipo, byte[] conteudo)
    {
        var extensao = Path.GetExtension(nome);
        var filtros = extensao.Length > 0 ? new[] { (extensao.TrimStart('.').ToUpperInvariant(), new[] { "*" + extensao }) } : null;
        var caminho = await _janela.Janela!.ShowSaveFileAsync(
            "Guardar " + nome,
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            filtros);
        if (string.IsNullOrEmpty(caminho))
        {
            return;
        }

        // O diálogo não propõe o nome: fica pelo menos a extensão do ficheiro.
        if (Path.GetExtension(caminho).Length == 0)
        {
            caminho += extensao;
        }

        try
        {
            await File.WriteAllBytesAsync(caminho, conteudo);
        }
        catch (Exception erro) when (erro is IOException or UnauthorizedAccessException)
        {
            throw new ErroDaApi($"Não foi possível gravar {Path.GetFileName(caminho)}: {erro.Message}");
        }
    }
}
