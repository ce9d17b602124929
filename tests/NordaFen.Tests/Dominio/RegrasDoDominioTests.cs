/*
 * Checks domain rules directly, with no database: NIF and IBAN validation, the Permilagem range,
 * the split of an amount by permilagem, the budget's approval and monthly split, and quota values.
 */
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Orcamentos;

namespace NordaFen.Tests.Dominio;

public class RegrasDoDominioTests
{
    /// <summary>
    /// Spaces are accepted, a changed last digit fails the check, and hyphens are refused.
    /// </summary>
    [Theory]
    [InlineData("123 456 789", true)]
    [InlineData("123456780", false)]
    [InlineData("123-456-789", false)]
    public void Nif_confere_o_digito_de_controlo(string valor, bool valido)
        => Assert.Equal(valido, Nif.TentarCriar(valor, out _));

    /// <summary>
    /// Lower case and spaces are accepted; a changed final digit fails modulo 97, and a value that
    /// is too short is refused.
    /// </summary>
    [Theory]
    [InlineData("pt50 0002 0123 1234 5678 9015 4", true)]
    [InlineData("PT50000201231234567890155", false)]
    [InlineData("PT5000020123", false)]
    public void Iban_confere_o_modulo_97(string valor, bool valido)
        => Assert.Equal(valido, Iban.TentarCriar(valor, out _));

    [Fact]
    public void Permilagem_fora_do_intervalo_e_recusada()
    {
        // Zero and anything above 1000 are refused; within range, 250 per mil of 100 gives 25.00.
        Assert.Throws<ArgumentOutOfRangeException>(() => new Permilagem(0m));
        Assert.Throws<ArgumentOutOfRangeException>(() => new Permilagem(1000.0001m));
        Assert.Equal(25.00m, new Permilagem(250m).RatearDe(100m));
    }

    [Fact]
    public void Rateio_da_o_centimo_que_sobra_ao_maior_resto_e_exige_mil()
    {
        var condominio = new Condominio("Edifício Sol", "Rua A, 1");
        condominio.AdicionarFracao("A", new Permilagem(333.3333m));
        condominio.AdicionarFracao("B", new Permilagem(333.3333m));
        // The two fractions add up to 666.6666, short of 1000, so the split is refused.
        Assert.Throws<InvalidOperationException>(() => RateioPorPermilagem.Distribuir(condominio.Fracoes, 100m));

        condominio.AdicionarFracao("C", new Permilagem(333.3334m));
        var parcelas = RateioPorPermilagem.Distribuir(condominio.Fracoes, 100m);

        // The exact shares are 33.3333, 33.3333 and 33.3334. Rounding each to cents gives 99.99,
        // and the leftover cent goes to C, whose 33.334 has the largest remainder.
        Assert.Equal([33.33m, 33.33m, 33.34m], parcelas.Select(p => p.Valor));
    }

    [Fact]
    public void Orcamento_aprova_se_uma_vez_com_rubricas_e_reparte_pelos_meses()
    {
        var orcamento = new Orcamento(Guid.NewGuid(), 2026);
        Assert.Throws<InvalidOperationException>(() => orcamento.Aprovar(new DateOnly(2026, 1, 15)));

        orcamento.AcrescentarRubrica("Limpeza", 1000.05m);
        // The duplicate check ignores case and surrounding spaces.
        Assert.Throws<InvalidOperationException>(() => orcamento.AcrescentarRubrica(" limpeza ", 10m));
        orcamento.Aprovar(new DateOnly(2026, 1, 15));

        Assert.Throws<InvalidOperationException>(() => orcamento.AcrescentarRubrica("Seguro", 10m));
        Assert.Throws<InvalidOperationException>(() => orcamento.Aprovar(new DateOnly(2026, 2, 1)));
        // 1000.05 over twelve months is 83.3375, and twelve times 83.33 leaves 9 cents. For the
        // sum to give back 1000.05, nine months must carry 83.34.
        Assert.Equal(83.34m, orcamento.ValorDoMes(9));
        Assert.Equal(83.33m, orcamento.ValorDoMes(10));
        Assert.Equal(1000.05m, orcamento.ValoresMensais().Sum());
    }

    [Fact]
    public void Valores_anteriores_sem_arranque_nao_apagam_a_quota_em_vigor()
    {
        var condominio = new Condominio("Edifício Sol", "Rua A, 1");
        condominio.AdoptarQuotaFixa(new DateOnly(2026, 1, 1), 40m, 4m);

        // An empty list leaves the quota adopted just before in place.
        condominio.DefinirValoresAnteriores([]);

        Assert.Equal(40m, Assert.Single(condominio.ValoresDeQuota).Quota);
    }
}
