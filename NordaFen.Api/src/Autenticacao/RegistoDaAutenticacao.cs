using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using NordaFen.Application.Autenticacao;
using NordaFen.Application.Comum;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Api.Autenticacao;

/// <summary>
/// A entrada (Identity sobre <see cref="Utilizador"/>), as sessões, os tokens de acesso e as
/// regras de quem pode o quê.
/// </summary>
public static class RegistoDaAutenticacao
{
    /// <summary>Quem tem acesso ao condomínio escolhido, com qualquer papel: as leituras das páginas dos condóminos.</summary>
    public const string Membro = "Membro";

    /// <summary>Quem administra o condomínio escolhido: as escritas e o resto das leituras.</summary>
    public const string Administrador = nameof(PapelNoCondominio.Administrador);

    /// <summary>Quanto vale um token de renovação; cada renovação dá outro com a validade inteira.</summary>
    public static readonly TimeSpan ValidadeDaSessao = TimeSpan.FromDays(30);

    public static IServiceCollection AddAutenticacaoDaApi(this IServiceCollection servicos, IConfiguration configuracao)
    {
        // Sem chave não se arranca: ela nunca vem do repositório, e o HS256 pede 256 bits.
        var chave = configuracao["Jwt:Chave"];
        if (string.IsNullOrWhiteSpace(chave) || Encoding.UTF8.GetByteCount(chave) < 32)
            throw new InvalidOperationException(
                "Falta a chave dos tokens 'Jwt:Chave' (pelo menos 32 caracteres) na configuração. Vem do ambiente " +
                "(Jwt__Chave), nunca do repositório.");
        var chaveDosTokens = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(chave));

        servicos.AddHttpContextAccessor();
        servicos.AddScoped<IUtilizadorAtual, UtilizadorAtual>();
        servicos.AddScoped<ICondominioAtual, CondominioAtual>();
        servicos.AddSingleton<IEmissorDeTokens>(s => new EmissorDeTokens(chaveDosTokens, s.GetRequiredService<IRelogio>()));
        servicos.AddScoped<ISessoes>(s => new Sessoes(s.GetRequiredService<NordaFenDbContext>(),
            s.GetRequiredService<IRelogio>(), s.GetRequiredService<ILogger<Sessoes>>(), ValidadeDaSessao));

        // As regras da palavra-passe são as que a página da primeira conta anuncia: 10 caracteres,
        // maiúsculas, minúsculas, algarismos e um símbolo. O bloqueio fica nos valores do Identity.
        servicos.AddIdentityCore<Utilizador>(opcoes =>
            {
                opcoes.Password.RequiredLength = 10;
                // O email é o nome de entrada: o Identity confere-o (InvalidEmail, MensagensDoIdentity).
                opcoes.User.RequireUniqueEmail = true;
                opcoes.Lockout.AllowedForNewUsers = true;
            })
            .AddEntityFrameworkStores<NordaFenDbContext>();

        servicos.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
            .AddJwtBearer(opcoes =>
            {
                opcoes.MapInboundClaims = false;
                opcoes.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    IssuerSigningKey = chaveDosTokens,
                    ValidAlgorithms = [SecurityAlgorithms.HmacSha256],
                    NameClaimType = Reivindicacoes.Nome,
                    RoleClaimType = Reivindicacoes.Papel,
                };
            });

        servicos.AddAuthorizationBuilder()
            .AddPolicy(Membro, regra => regra.RequireClaim(Reivindicacoes.Condominio))
            .AddPolicy(Administrador, regra => regra.RequireClaim(Reivindicacoes.Condominio).RequireRole(Administrador));

        return servicos;
    }
}
