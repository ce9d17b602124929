using System.Net.Http.Json;
using System.Text.Json;

namespace NordaFen.Desktop.Actualizacoes;

/// <summary>
/// Vê se há uma versão mais nova do programa, por um pequeno manifesto (a versão mais nova e
/// onde a buscar) cujo endereço vem da variável <see cref="Variavel"/>. Sem ela não se verifica
/// nada; uma verificação que falhe vale por não haver versão nova.
/// </summary>
public sealed class ServicoDeActualizacoes
{
    public const string Variavel = "NORDAFEN_ACTUALIZACOES";

    /// <summary>O manifesto, e o que o aviso mostra.</summary>
    public sealed record VersaoNova(string Versao, string Endereco);

    private readonly IHttpClientFactory _http;

    public ServicoDeActualizacoes(IHttpClientFactory http) => _http = http;

    /// <summary>A versão nova, ou <c>null</c> quando a que corre já é a mais recente.</summary>
    public async Task<VersaoNova?> VerificarAsync()
    {
        if (Environment.GetEnvironmentVariable(Variavel) is not { Length: > 0 } endereco)
        {
            return null;
        }
        try
        {
            var manifesto = await _http.CreateClient().GetFromJsonAsync<VersaoNova>(endereco, JsonSerializerOptions.Web);
            var actual = typeof(ServicoDeActualizacoes).Assembly.GetName().Version!;
            return manifesto is not null && Version.TryParse(manifesto.Versao, out var versao) && versao > actual
                ? manifesto
                : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
