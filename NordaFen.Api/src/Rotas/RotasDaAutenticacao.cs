/*
 * Maps the auth group of routes. Sign-in checks the password through Identity and returns an
 * access token with no condominium, a renewal token, and the condominiums the user can reach. The
 * client then posts one of those to auth/condominio, using the sign-in token, which binds the
 * session and returns a token that carries the condominium and role. Renewal rebuilds the token
 * from the stored session alone. AcessiveisAsync is the one source of the accessible list for all
 * three steps. The first-account pair works only while the configuration flag is on and no user
 * exists.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using NordaFen.Api.Autenticacao;
using NordaFen.Application.Autenticacao;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Portal;
using NordaFen.Contracts.Autenticacao;
using NordaFen.Contracts.Portal;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Api.Rotas;

/// <summary>
/// auth/*: entrar, escolher o condomínio, renovar, sair, definir a senha do convite e a primeira
/// conta de uma instalação nova.
/// </summary>
public static class RotasDaAutenticacao
{
    public static void MapearAutenticacao(this IEndpointRouteBuilder rotas)
    {
        var auth = rotas.MapGroup("auth");

        // 401 tanto para a senha errada como para a conta desconhecida ou bloqueada: quem tenta
        // não fica a saber qual delas foi.
        auth.MapPost("entrar", async (PedidoDeEntrada pedido, UserManager<Utilizador> utilizadores,
            ISessoes sessoes, IEmissorDeTokens emissor, NordaFenDbContext db, CancellationToken ct) =>
        {
            var utilizador = await utilizadores.FindByEmailAsync(pedido.Email ?? "");
            // Lockout is checked before the password, so a right password during lockout still
            // gets 401 and adds nothing to the failure count.
            if (utilizador is null || await utilizadores.IsLockedOutAsync(utilizador))
                return Results.Unauthorized();
            if (!await utilizadores.CheckPasswordAsync(utilizador, pedido.Senha ?? ""))
            {
                // With lockout enabled for new users in RegistoDaAutenticacao, repeated failures
                // here lock the account at Identity's default thresholds.
                await utilizadores.AccessFailedAsync(utilizador);
                return Results.Unauthorized();
            }
            // Success clears the count, so failures spread across good sign-ins never add up to a
            // lockout.
            await utilizadores.ResetAccessFailedCountAsync(utilizador);

            // No condominium or role is passed, so this token fails both the Membro and
            // Administrador policies until the client calls auth/condominio.
            var token = emissor.Emitir(utilizador.Id, utilizador.Email!, utilizador.Nome);
            // The session opens unbound, and its renewal token is what auth/condominio later binds
            // to a condominium.
            var sessao = await sessoes.AbrirAsync(utilizador.Id, ct);
            return Results.Ok(new RespostaDeEntrada(token.Valor, token.Expira, sessao.TokenDeRenovacao, sessao.Expira,
                await AcessiveisAsync(db, utilizador.Id, ct)));
        });

        // A sessão fica presa ao condomínio escolhido; o token novo leva-o com o papel.
        auth.MapPost("condominio", async (PedidoDeEscolhaDeCondominio pedido, ClaimsPrincipal quem,
            ISessoes sessoes, IEmissorDeTokens emissor, NordaFenDbContext db, CancellationToken ct) =>
        {
            // RequireAuthorization guarantees a validated token, and MapInboundClaims is off, so
            // the claim keeps the name "sub" that EmissorDeTokens wrote.
            var utilizadorId = Guid.Parse(quem.FindFirstValue(Reivindicacoes.Utilizador)!);
            // The role comes from the user's access row, not from the request, so a caller cannot
            // pick a role for a condominium they are not in.
            var escolhido = (await AcessiveisAsync(db, utilizadorId, ct)).SingleOrDefault(c => c.Id == pedido.CondominioId);
            if (escolhido is null)
                return Results.Forbid();

            // It is the renewal token from the body, not the bearer token, that names the session
            // to bind. A missing token is sent as an empty string.
            var sessao = await sessoes.PrenderAsync(pedido.TokenDeRenovacao ?? "", utilizadorId, escolhido.Id, escolhido.Papel, ct);
            if (sessao is null)
                return Results.Unauthorized();

            // Email and name are copied from the current token's claims, not read again from the
            // database.
            var token = emissor.Emitir(utilizadorId, quem.FindFirstValue(Reivindicacoes.Email) ?? "",
                quem.FindFirstValue(Reivindicacoes.Nome) ?? "", escolhido.Id, escolhido.Papel);
            return Results.Ok(new RespostaDeCondominioEscolhido(token.Valor, token.Expira, sessao.TokenDeRenovacao,
                sessao.Expira, escolhido.Id, escolhido.Nome, escolhido.Papel));
        }).RequireAuthorization();

        // Um token de renovação que já não vale é 401: o cliente termina a sessão.
        auth.MapPost("renovar", async (PedidoDeRenovacao pedido, ISessoes sessoes, IEmissorDeTokens emissor,
            NordaFenDbContext db, CancellationToken ct) =>
        {
            // A null means the renewal token no longer counts, and the client ends the session on
            // the 401.
            var retomada = await sessoes.RenovarAsync(pedido.TokenDeRenovacao ?? "", ct);
            if (retomada is null)
                return Results.Unauthorized();

            // Accesses are read again on every renewal. If the bound condominium has left the
            // list, for example after the access was removed, escolhido is null and the new token
            // carries neither condominium nor role, so the user is back to choosing.
            var acessiveis = await AcessiveisAsync(db, retomada.UtilizadorId, ct);
            var escolhido = acessiveis.SingleOrDefault(c => c.Id == retomada.CondominioId);
            // The role comes from the session, as stored when it was bound, not from the current
            // access row.
            var token = emissor.Emitir(retomada.UtilizadorId, retomada.Email, retomada.Nome ?? "",
                escolhido?.Id, escolhido is null ? null : retomada.Papel);
            return Results.Ok(new RespostaDeRenovacao(token.Valor, token.Expira, retomada.TokenDeRenovacao,
                retomada.Expira, retomada.Nome ?? "", retomada.Email, acessiveis, escolhido?.Id, escolhido?.Nome,
                escolhido is null ? null : retomada.Papel));
        });

        // Sign-out takes only the renewal token in the body and needs no access token. An expired
        // access token still lets the client close the session.
        auth.MapPost("sair", (PedidoDeSaida pedido, ISessoes sessoes, CancellationToken ct) =>
            sessoes.FecharAsync(pedido.TokenDeRenovacao ?? "", ct));

        // This route has no authorization requirement, so the invitation service behind it must
        // check the request on its own.
        auth.MapPost("definir-senha", (PedidoDeDefinicaoDeSenha pedido, IConvitesAoPortal convites, CancellationToken ct) =>
            convites.DefinirSenhaAsync(pedido, ct));

        // A primeira conta só se cria pelo ecrã onde a instalação o permite (Local:PrimeiraContaPeloEcra)
        // e enquanto não houver conta nenhuma.
        auth.MapGet("primeira-conta", async (IConfiguration configuracao, UserManager<Utilizador> utilizadores,
            CancellationToken ct) =>
            new PrimeiraConta(configuracao.GetValue<bool>("Local:PrimeiraContaPeloEcra")
                && !await utilizadores.Users.AnyAsync(ct)));

        auth.MapPost("primeira-conta", async (PedidoDePrimeiraConta pedido, IConfiguration configuracao,
            UserManager<Utilizador> utilizadores, CancellationToken ct) =>
        {
            // When the flag is off, the route answers 404, the same as if it did not exist.
            if (!configuracao.GetValue<bool>("Local:PrimeiraContaPeloEcra"))
                return Results.NotFound();
            // PedidoEmConflito becomes a 409 with this message in TraduzirErrosAsync.
            if (await utilizadores.Users.AnyAsync(ct))
                throw new PedidoEmConflito("Esta instalação já tem conta. Entre com ela.");

            // The email is also the UserName because it is the sign-in name. Identity applies the
            // password rules from RegistoDaAutenticacao, and each failure is joined into one 400
            // message.
            var resultado = await utilizadores.CreateAsync(
                new Utilizador { UserName = pedido.Email, Email = pedido.Email, Nome = pedido.Nome ?? "" }, pedido.Senha ?? "");
            if (!resultado.Succeeded)
                throw new PedidoInvalido(MensagensDoIdentity.Juntar(resultado));
            return Results.Ok();
        });
    }

    /// <summary>Os condomínios a que o utilizador tem acesso, com o papel, pelo nome.</summary>
    private static async Task<IReadOnlyList<CondominioAcessivel>> AcessiveisAsync(
        NordaFenDbContext db, Guid utilizadorId, CancellationToken ct)
    {
        // The join runs in the database. Sorting happens afterwards in memory because it uses a
        // culture comparer. Papel.ToString() yields the enum name, which matches the role that the
        // Administrador policy requires.
        var acessos = await db.Acessos
            .Where(a => a.UtilizadorId == utilizadorId)
            .Join(db.Condominios, a => a.CondominioId, c => c.Id, (a, c) => new { c.Id, c.Nome, a.Papel })
            .ToListAsync(ct);
        return acessos
            .Select(a => new CondominioAcessivel(a.Id, a.Nome, a.Papel.ToString()))
            .OrderBy(c => c.Nome, StringComparer.CurrentCulture)
            .ToList();
    }
}
