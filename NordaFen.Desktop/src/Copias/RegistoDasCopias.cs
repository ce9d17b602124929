using System.Text.Json;

namespace NordaFen.Desktop.Copias;

/// <summary>
/// O que as cópias lembram de um arranque para o outro: quando se fez a última cópia à mão e
/// com que versão do programa se arrancou da última vez.
/// </summary>
internal sealed record RegistoDasCopias(DateTime? UltimaCopiaAMao, string? UltimaVersao)
{
    public static RegistoDasCopias Ler(PastaDeDados dados) =>
        File.Exists(dados.RegistoDasCopias)
            ? JsonSerializer.Deserialize<RegistoDasCopias>(File.ReadAllText(dados.RegistoDasCopias)) ?? new(null, null)
            : new(null, null);

    public void Gravar(PastaDeDados dados) =>
        File.WriteAllText(dados.RegistoDasCopias, JsonSerializer.Serialize(this));
}
