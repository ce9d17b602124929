using System.Text;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Portal;
using NordaFen.Contracts.Portal;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Infrastructure.Data;
using NordaFen.Infrastructure.Recibos;

namespace NordaFen.Infrastructure.Portal;

/// Onde é que o portal mora: o corpo do email leva o endereço para definir
/// a senha, por isso tem de haver sempre um.
public sealed class OpcoesDoPortal
{
    public string Endereco { get; set; } = "https://condominios.example";
}

public sealed class ConvitesAoPortal : IConvitesAoPortal
{
    /// <summary>
    /// Fourteen days from the send time. The date printed in the email is agora plus this span,
    /// formatted dd/MM/yyyy.
    /// </summary>
    private static readonly TimeSpan ValidadeDoConvite = TimeSpan.FromDays(14);

    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;
    private readonly IRelogio _relogio;
    private readonly ICarteiro _carteiro;
    private readonly UserManager<Utilizador> _utilizadores;
    private readonly OpcoesDoPortal _opcoes;

    public ConvitesAoPortal(NordaFenDbContext db,
            ICondominioAtual condominioAtual, IRelogio relogio,
            ICarteiro carteiro, UserManager<Utilizador> utilizadores,
            OpcoesDoPortal opcoes)
    {
        _db = db;
        _condominioAtual = condominioAtual;
        _relogio = relogio;
        _carteiro = carteiro;
        _utilizadores = utilizadores;
        _opcoes = opcoes;
    }

    public async Task<ConviteEnviado> ConvidarAsync(Guid condominoId, CancellationToken ct = default)
    {
        // Guid.Empty means no condominium has been chosen. Every lookup below is scoped to the
        // current one.
        if (_condominioAtual.Id == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");

        var condomino = await _db.Condominos.SingleOrDefaultAsync(c => c.Id == condominoId, ct)
            ?? throw new PedidoInvalido("O condómino não existe neste condomínio.");

        if (string.IsNullOrWhiteSpace(condomino.Email))
            throw new PedidoInvalido($"{condomino.Nome} não tem email na ficha: é para lá que vai o convite.");

        // Só entra no portal quem é titular de pelo menos uma fracção.
        var temTitularidades = await _db.Titularidades
            .AnyAsync(t => t.CondominoId == condominoId && t.Ate == null, ct);

        if (!temTitularidades)
            throw new PedidoInvalido($"{condomino.Nome} não é titular de nenhuma fracção: não teria nada para ver no portal.");

        if (!_carteiro.Configurado)
            throw new PedidoInvalido("O envio de email ainda não está configurado.");

        var email = condomino.Email.Trim();

        // O login é o email: se já existe um utilizador com aquele email,
        // é esse que fica ligado ao condomínio.
        var utilizador = await _utilizadores.FindByEmailAsync(email);
        if (utilizador is null)
        {
            utilizador = new Utilizador { UserName = email, Email = email, Nome = condomino.Nome };
            var criado = await _utilizadores.CreateAsync(utilizador);
            if (!criado.Succeeded)
                throw new PedidoInvalido("Não foi possível criar a conta: "
                    + string.Join(" ", criado.Errors.Select(e => e.Description)));
        }

        var agora = _relogio.Agora;
        await LigarAsync(utilizador.Id, condominoId, agora, ct);

        // This is read after any creation, so a login created above never has a password and
        // always gets the link.
        var jaTemSenha = await _utilizadores.HasPasswordAsync(utilizador);

        // Sem senha o convite leva o link para a escolher; com senha é só um
        // aviso de que já pode entrar.
        string? link = null;
        if (!jaTemSenha)
        {
            var token = utilizador.Convidar(agora, ValidadeDoConvite);
            link = _opcoes.Endereco.TrimEnd('/') + "/definir-senha?convite=" + token;
        }

        // The email goes out while the new login and access are only tracked, not saved. If
        // sending throws, SaveChangesAsync below is never reached. A login that CreateAsync
        // already wrote stays in place and is found by email on the next try.
        var (para, ensaio) = await EnviarAsync(condomino.Nome, email, "Acesso ao portal do condomínio",
            "convite", (condominio, emEnsaio) => Corpo(condomino.Nome, condominio, email, link, agora.Add(ValidadeDoConvite), emEnsaio), ct);

        // Gravado só depois de o email seguir: se o envio falhar, nem o acesso
        // nem o convite ficam gravados.
        await _db.SaveChangesAsync(ct);

        // "Convidado" enquanto não há senha; "Activo" quando já há.
        return new ConviteEnviado(
            new EstadoNoPortal(jaTemSenha ? "Activo" : "Convidado", agora),
            para, email, ensaio);
    }

    public async Task<ConviteEnviado> ReporSenhaAsync(Guid condominoId, CancellationToken ct = default)
    {
        if (_condominioAtual.Id == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");

        var condomino = await _db.Condominos.SingleOrDefaultAsync(c => c.Id == condominoId, ct)
            ?? throw new PedidoInvalido("O condómino não existe neste condomínio.");

        // A conta acha-se pelo acesso do condómino ao condomínio activo, e não
        // pelo email da ficha, que pode ter mudado entretanto.
        var acesso = await _db.Acessos.SingleOrDefaultAsync(
            a => a.CondominioId == _condominioAtual.Id && a.CondominoId == condominoId, ct);

        // The login is found by the stored id, so a changed record email cannot lead to a
        // different account.
        var utilizador = acesso is null ? null : await _utilizadores.FindByIdAsync(acesso.UtilizadorId.ToString());

        if (acesso is null || utilizador is null)
            throw new PedidoInvalido($"{condomino.Nome} não tem acesso ao portal: é preciso convidar primeiro.");

        // Quem ainda não definiu a palavra-passe precisa do convite outra vez,
        // não de uma reposição.
        if (!await _utilizadores.HasPasswordAsync(utilizador))
            throw new PedidoInvalido($"{condomino.Nome} ainda não definiu a palavra-passe: reenvie o convite.");

        var email = utilizador.Email;

        // Se o email da ficha já não é o da conta, não se manda nada: o
        // condómino tem de ser convidado outra vez pelo email novo.
        if (!string.Equals(condomino.Email?.Trim(), email, StringComparison.OrdinalIgnoreCase))
            throw new PedidoInvalido(
                $"O email da ficha de {condomino.Nome} já não é o da conta ({email}): reenvie o convite.");

        if (!_carteiro.Configurado)
            throw new PedidoInvalido("O envio de email ainda não está configurado.");

        var agora = _relogio.Agora;

        // Um convite novo substitui o anterior.
        var token = utilizador.Convidar(agora, ValidadeDoConvite);
        var link = _opcoes.Endereco.TrimEnd('/') + "/definir-senha?convite=" + token;

        var (para, ensaio) = await EnviarAsync(condomino.Nome, email,
            "Nova palavra-passe do portal do condomínio", "pedido de nova palavra-passe",
            (condominio, emEnsaio) => CorpoDaReposicao(condomino.Nome, condominio, email, link,
                agora.Add(ValidadeDoConvite), emEnsaio), ct);

        await _db.SaveChangesAsync(ct);

        // This reports "Activo" because a password was just confirmed to exist. The date is when
        // the access was last invited, not now.
        return new ConviteEnviado(new EstadoNoPortal("Activo", acesso.ConvidadoEm), para, email, ensaio);
    }

    /// O corpo da mensagem chega como callback, que recebe o nome do
    /// condomínio e se o envio é de ensaio.
    private async Task<(string Para, bool Ensaio)> EnviarAsync(string nome, string email,
        string assunto, string oQue, Func<string, bool, string> corpo, CancellationToken ct)
    {
        var condominio = await _db.Condominios.AsNoTracking()
            .Where(c => c.Id == _condominioAtual.Id).Select(c => c.Nome).SingleAsync(ct);

        // There is at most one row of receipt data. When none exists, no reply-to address is given
        // and the generic sign-off is used.
        var dados = await _db.DadosDosRecibos.AsNoTracking().SingleOrDefaultAsync(ct);

        var destinoDeEnsaio = _carteiro.DestinoDeEnsaio;
        // When a test destination is configured, every message goes there instead of to the owner.
        // The subject and body then say so.
        var para = destinoDeEnsaio ?? email;

        try
        {
            await _carteiro.EnviarAsync(new MensagemDeEmail(
                para, nome,
                condominio, dados?.Email,
                (destinoDeEnsaio is null ? "" : "[ENSAIO] ") + assunto + " " + condominio,
                corpo(condominio, destinoDeEnsaio is not null),
                NotaDosEmails.Para(_carteiro.Remetente, dados?.Email),
                Despedida(condominio, dados?.NomeDoAdministrador),
                null), ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new PedidoInvalido($"O email do {oQue} não seguiu: " + ex.Message);
        }

        return (para, destinoDeEnsaio is not null);
    }

    private async Task LigarAsync(Guid utilizadorId, Guid condominoId, DateTimeOffset agora, CancellationToken ct)
    {
        // Um acesso, um condómino: ao ligar a conta ao condómino escolhido,
        // desligam-se deste condómino os acessos de outras contas. Um acesso
        // Condomino só existe para essa ligação, por isso apaga-se; os outros
        // papéis ficam, apenas sem condómino.
        var acessos = await _db.Acessos.Where(a => a.CondominioId == _condominioAtual.Id &&
            (a.UtilizadorId == utilizadorId || a.CondominoId == condominoId)).ToListAsync(ct);

        // Only other logins' rows are touched here. This login's own row is reused below, whatever
        // its role.
        foreach (var a in acessos.Where(a => a.UtilizadorId != utilizadorId))
        {
            if (a.Papel == PapelNoCondominio.Condomino)
                _db.Acessos.Remove(a);
            else
                a.CondominoId = null;
        }

        // This assumes at most one access per user per condominium. SingleOrDefault throws if two
        // rows exist.
        var desteUtilizador = acessos.SingleOrDefault(a => a.UtilizadorId == utilizadorId);
        if (desteUtilizador is null)
        {
            desteUtilizador = new AcessoACondominio
            {
                UtilizadorId = utilizadorId,
                CondominioId = _condominioAtual.Id,
                Papel        = PapelNoCondominio.Condomino
            };
            _db.Acessos.Add(desteUtilizador);
        }

        desteUtilizador.CondominoId  = condominoId;
        // Re-inviting resets the invite date, so the date reported in EstadoNoPortal moves with
        // each new invite.
        desteUtilizador.ConvidadoEm  = agora;
    }

    private static string Corpo(string nome, string condominio, string email, string? link,
        DateTimeOffset expira, bool ensaio)
    {
        var sb = new StringBuilder();

        // In test mode the body starts by naming the real recipient, because the message itself
        // goes elsewhere.
        if (ensaio)
        {
            sb.AppendLine("*** ENSAIO ***");
            sb.AppendLine($"Fora do ensaio este convite seria enviado para {email}.");
            sb.AppendLine();
        }

        sb.AppendLine($"Exmo(a). Sr(a). {nome},");
        sb.AppendLine();
        sb.AppendLine($"A administração do condomínio {condominio} passou a disponibilizar um portal "
            + "onde pode consultar os seus recibos, a conta corrente da sua fracção, as despesas "
            + "e os saldos do condomínio, e as assembleias.");
        sb.AppendLine();

        // A null link means the login already has a password. Only the sign-in reminder is sent
        // then, with no expiry date.
        if (link is not null)
        {
            sb.AppendLine($"Para definir a sua palavra-passe, abra este endereço até {expira:dd/MM/yyyy}:");
            sb.AppendLine(link);
            sb.AppendLine();
            sb.AppendLine($"Depois disso entra com o email {email} e a palavra-passe que escolheu.");
        }
        else
        {
            sb.AppendLine($"Já tem conta: entre com o email {email} e a sua palavra-passe de sempre.");
        }

        return sb.ToString();
    }

    private static string CorpoDaReposicao(string nome, string condominio, string email,
        string link, DateTimeOffset expira, bool ensaio)
    {
        var sb = new StringBuilder();

        if (ensaio)
        {
            sb.AppendLine("*** ENSAIO ***");
            sb.AppendLine($"Fora do ensaio este email seria enviado para {email}.");
            sb.AppendLine();
        }

        sb.AppendLine($"Exmo(a). Sr(a). {nome},");
        sb.AppendLine();
        sb.AppendLine($"A administração do condomínio {condominio} enviou-lhe um endereço para "
            + "escolher uma nova palavra-passe do portal.");
        sb.AppendLine();
        sb.AppendLine($"Abra este endereço até {expira:dd/MM/yyyy}:");
        sb.AppendLine(link);
        sb.AppendLine();
        sb.AppendLine($"Depois disso entra com o email {email} e a nova palavra-passe. Até lá, a "
            + "palavra-passe antiga continua a servir.");

        return sb.ToString();
    }

    /// A despedida leva o nome do administrador, quando o há, e o do condomínio.
    private static string Despedida(string condominio, string? administrador)
        => "Com os melhores cumprimentos,\n" + (administrador ?? "A administração") + "\n" + condominio;

    public async Task RetirarAcessoAsync(Guid condominoId, CancellationToken ct = default)
    {
        if (_condominioAtual.Id == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");

        var acessos = await _db.Acessos
            .Where(a => a.CondominioId == _condominioAtual.Id && a.CondominoId == condominoId)
            .ToListAsync(ct);

        // With no matching access this loop does nothing and the save writes nothing, so revoking
        // twice is harmless.
        foreach (var a in acessos)
        {
            if (a.Papel == PapelNoCondominio.Condomino)
                _db.Acessos.Remove(a);       // o acesso só existia para o portal
            else
                a.CondominoId = null;        // um Gestor continua a ser um Gestor
        }

        await _db.SaveChangesAsync(ct);
    }

    public async Task<SenhaDefinida> DefinirSenhaAsync(PedidoDeDefinicaoDeSenha pedido, CancellationToken ct = default)
    {
        // The link carries the raw token and only its digest is looked up, so the token itself is
        // never compared. A missing token becomes an empty string rather than null.
        var resumo = TokenDeRenovacao.ResumoDe(pedido.Convite ?? "");

        // O resumo compara-se na base de dados.
        var utilizador = await _db.Users.SingleOrDefaultAsync(
            u => u.ResumoDoConvite == resumo, ct);

        // An unknown token, a user with no pending invite and an expired invite all get the same
        // message, so the reply does not tell them apart. The expiry is checked against the same
        // clock that set it.
        if (utilizador?.ConviteExpira is not { } expira || expira < _relogio.Agora)
            throw new PedidoInvalido("Este link já não é válido. Peça à administração do condomínio um convite novo.");

        // A senha nova é validada antes de a antiga sair, para que uma senha
        // recusada não deixe a conta sem nenhuma.
        foreach (var validador in _utilizadores.PasswordValidators)
        {
            // A null password is validated as an empty string, so it is rejected by whatever
            // validators are registered rather than failing on null.
            var validacao = await validador.ValidateAsync(_utilizadores, utilizador, pedido.Senha ?? "");
            if (!validacao.Succeeded)
                throw new PedidoInvalido(MensagensDoIdentity.Juntar(validacao));
        }

        // Quem recebeu o convite no email prova que o email é seu: a senha
        // substitui a que houver e o email fica confirmado.
        if (await _utilizadores.HasPasswordAsync(utilizador))
            await _utilizadores.RemovePasswordAsync(utilizador);

        // The old password has already been removed at this point. The validators above already
        // passed on this same value.
        var resultado = await _utilizadores.AddPasswordAsync(utilizador, pedido.Senha ?? "");
        if (!resultado.Succeeded)
            throw new PedidoInvalido(MensagensDoIdentity.Juntar(resultado));

        // Spending the invite makes the link single-use. A second request with the same token
        // fails the check above.
        utilizador.GastarConvite();
        // Receiving the link at that address counts as proof of ownership, so the email is
        // confirmed without a separate step.
        utilizador.EmailConfirmed = true;
        await _utilizadores.UpdateAsync(utilizador);

        return new SenhaDefinida(utilizador.Email!);
    }
}
