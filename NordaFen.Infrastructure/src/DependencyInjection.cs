/*
 * Registers the infrastructure services: the database context, the clock, the mail and portal
 * options, and the application's service implementations. The connection string is read first, and
 * its form selects either SQLite or PostgreSQL for the one NordaFenDbContext. Mail settings are
 * copied from the Email section into a single OpcoesDeEmail instance. The portal address is copied
 * from configuration into OpcoesDoPortal. All options and services are registered on the same
 * collection, which is returned for chaining.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using NordaFen.Application.Assembleias;
using NordaFen.Application.Comum;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Despesas;
using NordaFen.Application.Orcamentos;
using NordaFen.Application.Condominios;
using NordaFen.Application.Condominos;
using NordaFen.Application.Fracoes;
using NordaFen.Application.Abertura;
using NordaFen.Application.Contas;
using NordaFen.Application.Documentos;
using NordaFen.Application.Seguros;
using NordaFen.Application.Portal;
using NordaFen.Application.Recibos;
using NordaFen.Infrastructure.Abertura;
using NordaFen.Infrastructure.Assembleias;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.ContasCorrentes;
using NordaFen.Infrastructure.Despesas;
using NordaFen.Infrastructure.Documentos;
using NordaFen.Infrastructure.Contas;
using NordaFen.Infrastructure.Orcamentos;
using NordaFen.Infrastructure.Condominios;
using NordaFen.Infrastructure.Condominos;
using NordaFen.Infrastructure.Data;
using NordaFen.Infrastructure.Fracoes;
using NordaFen.Infrastructure.Portal;
using NordaFen.Infrastructure.Recibos;
using NordaFen.Infrastructure.Seguros;

namespace NordaFen.Infrastructure;

public static class DependencyInjection
{
    /// <summary>
    /// This is the key under ConnectionStrings, which is also the ConnectionStrings__NordaFen
    /// environment variable.
    /// </summary>
    public const string NomeDaLigacao = "NordaFen";
    /// <summary>
    /// Assembly holding the SQLite migrations, so the SQLite and PostgreSQL migration sets are kept
    /// apart.
    /// </summary>
    public const string MigracoesSqlite = "NordaFen.Infrastructure.Sqlite";

    /// <summary>
    /// Decide o motor de dados pela forma da cadeia de ligação. A produção é PostgreSQL; o SQLite
    /// mantém-se para o desenvolvimento e os testes. Assim o registo não precisa de saber qual o ambiente.
    /// </summary>
    public static bool ESqlite(string ligacao) =>
        ligacao.TrimStart().StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Throws before registering anything if the connection string is missing, so a misconfigured
    /// host fails at startup rather than on the first query.
    /// </summary>
    public static IServiceCollection AddInfrastructure(
        this IServiceCollection services, IConfiguration configuration)
    {
        var ligacao = configuration.GetConnectionString(NomeDaLigacao);
        // A value that is only whitespace counts as missing, the same as an absent key.
        if (string.IsNullOrWhiteSpace(ligacao))
            throw new InvalidOperationException(
                $"Falta a cadeia de ligação '{NomeDaLigacao}' na configuração. Em desenvolvimento vem de " +
                $"appsettings.Development.json; em QA e produção, de ConnectionStrings__{NomeDaLigacao} " +
                "no ambiente.");

        // For example, "  data source=app.db" selects SQLite, because leading spaces are trimmed
        // and case is ignored. "Host=db;Database=x" selects PostgreSQL.
        if (ESqlite(ligacao))
        {
            // Both the context and its options are scoped, so each request or scope gets its own
            // context.
            services.AddDbContext<NordaFenDbContext>(opcoes => opcoes
                .UseSqlite(ligacao, sqlite => sqlite.MigrationsAssembly(MigracoesSqlite))
                .UseSnakeCaseNamingConvention(), ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        }
        else
        {
            // Sem cifra GSS: a ligação não a pede e o modo preferido só deixava queixas no log.
            ligacao = new NpgsqlConnectionStringBuilder(ligacao)
            {
                GssEncryptionMode = GssEncryptionMode.Disable
            }.ConnectionString;

            // PostgreSQL migrations are taken from the assembly that holds NordaFenDbContext.
            services.AddDbContext<NordaFenDbContext>(opcoes => opcoes
                .UseNpgsql(ligacao, npgsql => npgsql.MigrationsAssembly(
                    typeof(NordaFenDbContext).Assembly.FullName))
                .UseSnakeCaseNamingConvention(), ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        }

        // A single system clock is shared by every scope.
        services.AddSingleton<IRelogio, RelogioDoSistema>();

        // O correio. Senha, utilizador e destino de ensaio vêm da configuração, nunca do código.
        var correio = configuration.GetSection("Email");
        // Utilizador, Senha and DestinoDeEnsaio stay null when their keys are absent.
        var opcoesDeCorreio = new OpcoesDeEmail
        {
            Utilizador = correio["Utilizador"],
            Senha = correio["Senha"],
            DestinoDeEnsaio = correio["DestinoDeEnsaio"]
        };
        // An empty or absent Servidor keeps whatever default OpcoesDeEmail already holds.
        if (correio["Servidor"] is { Length: > 0 } servidor)
            opcoesDeCorreio.Servidor = servidor;
        // Sending to owners is on only when the value parses as true, so "yes", "1" or an absent
        // key all leave it off.
        opcoesDeCorreio.EnviarAosCondominos = bool.TryParse(correio["EnviarAosCondominos"], out var enviar)
            && enviar;
        // A missing or non-numeric Porta keeps the default port.
        if (int.TryParse(correio["Porta"], out var porta))
            opcoesDeCorreio.Porta = porta;

        // The values are read once here, so later changes to the Email section are not seen by
        // this instance.
        services.AddSingleton(opcoesDeCorreio);
        services.AddSingleton<ICarteiro, CarteiroSmtp>();
        services.AddScoped<IEnvioDeRecibos, EnvioDeRecibos>();
        services.AddSingleton<IDesenhadorDeAvisos, DesenhadorDeAvisosPdf>();
        services.AddScoped<IConsultaDeFracoes, ConsultaDeFracoes>();
        // Written with the namespace because the class has the same name as its namespace.
        services.AddScoped<ICondominios, Condominios.Condominios>();
        services.AddScoped<ICondominos, Condominos.Condominos>();
        services.AddScoped<IAbertura, RegistoDeAbertura>();
        services.AddScoped<ISeguros, Seguros.Seguros>();
        services.AddScoped<IRecibos, Recibos.Recibos>();
        services.AddScoped<IContas, RegistoDasContas>();
        services.AddScoped<IPortal, PortalDoCondomino>();
        services.AddScoped<IArquivoDeDocumentos, ArquivoDeDocumentos>();
        services.AddScoped<IConvitesAoPortal, ConvitesAoPortal>();
        // O endereço do portal vem da configuração; sem ele, usa-se o endereço por omissão.
        services.AddSingleton(new OpcoesDoPortal
        {
            Endereco = configuration["Portal:Endereco"] is { Length: > 0 } endereco
                ? endereco
                : "https://condominios.example"
        });
        services.AddSingleton<IDesenhadorDeRecibos, DesenhadorDeRecibosPdf>();
        services.AddScoped<IConsultaDeContasCorrentes, ConsultaDeContasCorrentes>();
        services.AddScoped<IRegistoDePagamentos, RegistoDePagamentos>();
        services.AddScoped<IEmissorDeQuotas, EmissorDeQuotas>();
        services.AddScoped<IConsultaDeAvisos, ConsultaDeAvisos>();
        services.AddScoped<IOrcamentos, Orcamentos.Orcamentos>();
        services.AddScoped<IDespesas, Despesas.Despesas>();
        services.AddScoped<IFornecedores, Despesas.Fornecedores>();
        services.AddScoped<IConsultaDeExecucao, Despesas.ConsultaDeExecucao>();
        // The concrete class is registered itself, and both interfaces resolve to it. A scope
        // therefore shares one Assembleias instance. Registering each interface with its own
        // implementation mapping would create two separate instances per scope.
        services.AddScoped<Infrastructure.Assembleias.Assembleias>();
        services.AddScoped<IAssembleias>(s => s.GetRequiredService<Infrastructure.Assembleias.Assembleias>());
        services.AddScoped<IConsultaDeActas>(s => s.GetRequiredService<Infrastructure.Assembleias.Assembleias>());
        services.AddSingleton<IDesenhadorDeActas, DesenhadorDeActasPdf>();

        // Returning the collection lets the caller chain further registrations.
        return services;
    }
}
