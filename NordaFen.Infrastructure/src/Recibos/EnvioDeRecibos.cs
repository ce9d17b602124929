using System.Text;
using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Recibos;
using NordaFen.Contracts.Recibos;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Recibos;

/// <summary>
/// O recibo por email: segue em anexo o PDF que se emitiu, para o email do condómino que
/// pagou — ou, em ensaio, para a caixa de ensaio. Sem endereço para onde ir não se envia nada.
/// Cada tentativa fica registada, com o que aconteceu.
/// </summary>
public sealed class EnvioDeRecibos(
    NordaFenDbContext db,
    ICondominioAtual condominioAtual,
    IRelogio relogio,
    ICarteiro carteiro,
    IRecibos recibos) : IEnvioDeRecibos
{
    public async Task<EstadoDoEmail> EstadoAsync(CancellationToken ct = default)
    {
        // Sem dados dos recibos guardados, o envio ao emitir está desligado.
        DadosDosRecibos? dados = await db.DadosDosRecibos.AsNoTracking().SingleOrDefaultAsync(ct);

        return new EstadoDoEmail(carteiro.Configurado, carteiro.DestinoDeEnsaio, dados?.EnviarPorEmailAoEmitir ?? false);
    }

    public async Task<EstadoDoEmail> DefinirEnvioAoEmitirAsync(bool ligado, CancellationToken ct = default)
    {
        if (condominioAtual.Id == Guid.Empty)
        {
            throw new PedidoInvalido("Não há condomínio escolhido.");
        }

        DadosDosRecibos? dados = await db.DadosDosRecibos.SingleOrDefaultAsync(ct);

        // A linha dos dados nasce com a primeira alteração, como nos recibos.
        if (dados is null)
        {
            dados = new DadosDosRecibos(condominioAtual.Id);
            db.DadosDosRecibos.Add(dados);
        }

        dados.DefinirEnvioAoEmitir(ligado);

        await db.SaveChangesAsync(ct);

        return await EstadoAsync(ct);
    }

    public async Task<EnvioPorEmail> EnviarAsync(Guid reciboId, CancellationToken ct = default)
    {
        if (!carteiro.Configurado)
        {
            throw new PedidoInvalido("O envio de email ainda não está configurado.");
        }

        // ObterAsync só encontra os recibos do condomínio escolhido.
        ReciboEmitido recibo = await recibos.ObterAsync(reciboId, ct)
            ?? throw new PedidoInvalido("O recibo não existe neste condomínio.");

        var pagador = await db.Pagamentos.AsNoTracking()
            .Where(p => p.Id == reciboId)
            .Select(p => p.PagadorId)
            .SingleAsync(ct);

        // O endereço é o do condómino que pagou; um endereço em branco é não ter endereço.
        string? destinatario = pagador is null
            ? null
            : await db.Condominos.AsNoTracking().Where(c => c.Id == pagador).Select(c => c.Email).SingleOrDefaultAsync(ct);
        destinatario = string.IsNullOrWhiteSpace(destinatario) ? null : destinatario.Trim();

        string? destinoDeEnsaio = carteiro.DestinoDeEnsaio;
        string? para = destinoDeEnsaio ?? destinatario;

        EnvioDeRecibo envio;
        if (para is null)
        {
            envio = new EnvioDeRecibo(condominioAtual.Id, reciboId, relogio.Agora, null, null, false, EstadoDoEnvio.SemEmail);
        }
        else
        {
            string? erro = null;
            try
            {
                await carteiro.EnviarAsync(await MensagemAsync(recibo, para, destinatario, destinoDeEnsaio is not null, ct), ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                erro = ex.Message;
            }

            envio = new EnvioDeRecibo(condominioAtual.Id, reciboId, relogio.Agora, destinatario, para,
                destinoDeEnsaio is not null, erro is null ? EstadoDoEnvio.Enviado : EstadoDoEnvio.Falhou, erro);
        }

        db.EnviosDeRecibos.Add(envio);
        await db.SaveChangesAsync(ct);

        return Descrever(envio);
    }

    /// <summary>Um envio registado, como a API o mostra.</summary>
    public static EnvioPorEmail Descrever(EnvioDeRecibo envio) =>
        new(envio.Em, envio.Estado.ToString(), envio.Para, envio.Destinatario, envio.Ensaio, envio.Erro);

    /// <summary>
    /// A mensagem com o recibo em anexo: o PDF guardado, o mesmo que se entrega na página.
    /// </summary>
    private async Task<MensagemDeEmail> MensagemAsync(ReciboEmitido recibo, string para, string? destinatario,
        bool ensaio, CancellationToken ct)
    {
        string condominio = await db.Condominios.AsNoTracking()
            .Where(c => c.Id == condominioAtual.Id).Select(c => c.Nome).SingleAsync(ct);
        DadosDosRecibos? dados = await db.DadosDosRecibos.AsNoTracking().SingleOrDefaultAsync(ct);
        byte[] pdf = await recibos.PdfAsync(recibo.Id, ct)
            ?? throw new PedidoInvalido("O recibo não existe neste condomínio.");

        var corpo = new StringBuilder();

        // Em ensaio, o corpo começa por dizer a quem o recibo iria de verdade.
        if (ensaio)
        {
            corpo.AppendLine("*** ENSAIO ***");
            corpo.AppendLine(destinatario is null
                ? "Fora do ensaio este recibo não seria enviado: o condómino não tem email."
                : $"Fora do ensaio este recibo seria enviado para {destinatario}.");
            corpo.AppendLine();
        }

        corpo.AppendLine(recibo.Pagador is { } nome ? $"Exmo(a). Sr(a). {nome}," : "Exmo(a). Sr(a).,");
        corpo.AppendLine();
        corpo.AppendLine($"Segue em anexo o recibo {recibo.Numero}, de {recibo.Data:dd/MM/yyyy}, "
            + $"no valor de {recibo.Valor:N2} €, da fracção {recibo.Fracao} do condomínio {condominio}.");

        return new MensagemDeEmail(
            para, recibo.Pagador,
            condominio, dados?.Email,
            (ensaio ? "[ENSAIO] " : "") + $"Recibo {recibo.Numero} {condominio}",
            corpo.ToString(),
            NotaDosEmails.Para(carteiro.Remetente, dados?.Email),
            "Com os melhores cumprimentos,\n" + (dados?.NomeDoAdministrador ?? "A administração") + "\n" + condominio,
            new AnexoDeEmail(recibo.NomeDoFicheiro, "application/pdf", pdf));
    }
}
