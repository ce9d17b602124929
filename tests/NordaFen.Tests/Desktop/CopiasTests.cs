/*
 * Tests the desktop backups on a data folder: daily and version-change copies at start-up, listing
 * a copy's condominiums, and restoring one at the next start. Each test works in a PastaDeEnsaio,
 * with PastaDeDados.Garantir supplying the folder layout. The "Pasta de dados" collection stops
 * these tests from running in parallel with others in that collection. ApiAsync starts the API on
 * the folder's database and token key.
 */
using Microsoft.Data.Sqlite;
using NordaFen.Desktop;
using NordaFen.Desktop.Copias;
using NordaFen.Tests.Api;

namespace NordaFen.Tests.Desktop;

[Collection("Pasta de dados")]
public class CopiasTests
{
    /// <summary>A API sobre a base de dados da pasta, como a secretaria a arranca.</summary>
    private static Task<ApiDeEnsaio> ApiAsync(PastaDeDados dados) => ApiDeEnsaio.ArrancarAsync(new Dictionary<string, string?>
    {
        ["ConnectionStrings:NordaFen"] = "Data Source=" + dados.BaseDeDados,
        ["Jwt:Chave"] = dados.ChaveDosTokens(),
    });

    [Fact]
    public async Task Uma_copia_com_dados_ve_se_e_repoe_se_no_arranque_seguinte()
    {
        using var pasta = new PastaDeEnsaio();
        var dados = PastaDeDados.Garantir();
        // A first Aplicar before any data exists. The only copy counted later is the one from the
        // second start-up.
        CopiasNoArranque.Aplicar(dados);
        await using (var api = await ApiAsync(dados))
        {
            await api.AdministradorAsync();
        }
        var copias = new CopiasDeSeguranca(dados, new JanelaPrincipal());
        Assert.True((await copias.EstadoAsync()).TemDados);

        // A cópia automática do arranque seguinte é a que se vai repor.
        CopiasNoArranque.Aplicar(dados);
        var copia = Assert.Single((await copias.EstadoAsync()).Guardadas);
        Assert.Equal(["Edifício das Flores"], (await copias.VerAsync(copia.Caminho)).Condominios);

        // After the copy, a second condominium and a session file are created, so the restore must
        // undo both.
        await using (var api = await ApiAsync(dados))
        {
            var (cliente, _) = api.NovaSessao();
            await cliente.EntrarAsync(ApiDeEnsaio.Email, ApiDeEnsaio.Senha);
            await cliente.CriarCondominioAsync(ApiDeEnsaio.Condominio("501234560") with { Nome = "Edifício Novo" });
        }
        await File.WriteAllTextAsync(dados.Sessao, "sessão dos dados de agora");

        // ReporAsync stages the copy and the following Aplicar puts it in place. The database is
        // back to one condominium and the session file is gone.
        await copias.ReporAsync(copia.Caminho);
        CopiasNoArranque.Aplicar(dados);

        Assert.Equal(["Edifício das Flores"], (await copias.VerAsync(dados.BaseDeDados)).Condominios);
        Assert.False(File.Exists(dados.Sessao));
        // The replaced database is kept as antes-de-repor-*.db and still holds both condominiums.
        var antes = Assert.Single(Directory.GetFiles(dados.Copias, "antes-de-repor-*.db"));
        Assert.Equal(2, (await copias.VerAsync(antes)).Condominios.Count);
    }

    [Fact]
    public async Task Um_ficheiro_que_nao_e_uma_base_do_programa_nao_se_repoe()
    {
        using var pasta = new PastaDeEnsaio();
        var dados = PastaDeDados.Garantir();
        var copias = new CopiasDeSeguranca(dados, new JanelaPrincipal());
        var outro = Path.Combine(pasta.Caminho, "outro.db");
        await File.WriteAllTextAsync(outro, "não é SQLite");

        // A plain text file fails with InvalidOperationException, and nothing is staged for the
        // next start.
        await Assert.ThrowsAsync<InvalidOperationException>(() => copias.ReporAsync(outro));
        Assert.False(File.Exists(dados.CopiaARepor));
    }

    [Fact]
    public void A_copia_automatica_faz_se_uma_vez_por_dia_e_antes_de_uma_nova_versao()
    {
        using var pasta = new PastaDeEnsaio();
        var dados = PastaDeDados.Garantir();
        // Pooling is off, so no pooled connection keeps the file open after each call returns.
        object? Sql(string ficheiro, string sql)
        {
            using var ligacao = new SqliteConnection($"Data Source={ficheiro};Pooling=False");
            ligacao.Open();
            using var comando = ligacao.CreateCommand();
            comando.CommandText = sql;
            return comando.ExecuteScalar();
        }
        Sql(dados.BaseDeDados, "CREATE TABLE t (x); INSERT INTO t VALUES (1)");

        CopiasNoArranque.Aplicar(dados);
        Sql(dados.BaseDeDados, "INSERT INTO t VALUES (2)");
        CopiasNoArranque.Aplicar(dados);

        // A do dia é a do primeiro arranque: o segundo não a refaz.
        var copia = Assert.Single(Directory.GetFiles(dados.Copias));
        Assert.Equal($"automatica-{DateTime.Now:yyyy-MM-dd}.db", Path.GetFileName(copia));
        // The copy holds one row because it was taken before the second insert.
        Assert.Equal(1L, Sql(copia, "SELECT count(*) FROM t"));

        // O último arranque foi de outra versão: antes de a nova abrir a base, fica uma cópia.
        File.WriteAllText(dados.RegistoDasCopias, """{"UltimaVersao":"0.9.0"}""");
        CopiasNoArranque.Aplicar(dados);
        // Exactly one antes-da-*.db copy appears after the version recorded in the register
        // differs.
        Assert.Single(Directory.GetFiles(dados.Copias, "antes-da-*.db"));
    }
}
