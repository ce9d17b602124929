/*
 * Provides the Entity Framework Core context on top of ASP.NET Identity user storage keyed by
 * Guid, and exposes the application's entity sets. When the model is built, it first applies every
 * configuration class in this assembly and then walks the entity types. Types implementing
 * IDeCondominio get a query filter matching CondominioId to CondominioAtualId, which comes from
 * the injected ICondominioAtual. On PostgreSQL, types deriving from Entidade also get an xmin
 * row-version column, and on SQLite a convention converts DateTimeOffset values.
 */
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Application.Comum;
using NordaFen.Domain.Assembleias;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Condominos;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Domain.Despesas;
using NordaFen.Domain.Documentos;
using NordaFen.Domain.Orcamentos;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Infrastructure.Documentos;
using NordaFen.Infrastructure.Recibos;

namespace NordaFen.Infrastructure.Data;

public sealed class NordaFenDbContext : IdentityUserContext<Utilizador, Guid>
{
    private readonly ICondominioAtual _condominioAtual;

    public NordaFenDbContext(
        DbContextOptions<NordaFenDbContext> options,
        ICondominioAtual condominioAtual)
        : base(options)
    {
        _condominioAtual = condominioAtual;
    }

    /// <summary>
    /// The filter reaches this property through the context, so EF Core reads it on every query
    /// from the context running that query, not once when the model is built.
    /// </summary>
    public Guid CondominioAtualId => _condominioAtual.Id;
    public DbSet<Condominio> Condominios => Set<Condominio>();
    public DbSet<Fracao> Fracoes => Set<Fracao>();
    public DbSet<Condomino> Condominos => Set<Condomino>();
    public DbSet<Titularidade> Titularidades => Set<Titularidade>();
    public DbSet<Encargo> Encargos => Set<Encargo>();
    public DbSet<EmissaoDeQuotas> EmissoesDeQuotas => Set<EmissaoDeQuotas>();
    public DbSet<SeguroAnual> SegurosAnuais => Set<SeguroAnual>();
    public DbSet<PdfDoRecibo> PdfsDosRecibos => Set<PdfDoRecibo>();
    public DbSet<DadosDosRecibos> DadosDosRecibos => Set<DadosDosRecibos>();
    public DbSet<EnvioDeRecibo> EnviosDeRecibos => Set<EnvioDeRecibo>();
    public DbSet<Orcamento> Orcamentos => Set<Orcamento>();
    public DbSet<Despesa> Despesas => Set<Despesa>();
    public DbSet<Fornecedor> Fornecedores => Set<Fornecedor>();
    public DbSet<Assembleia> Assembleias => Set<Assembleia>();
    public DbSet<TransferenciaEntreContas> TransferenciasEntreContas => Set<TransferenciaEntreContas>();
    public DbSet<TipoDeDocumento> TiposDeDocumento => Set<TipoDeDocumento>();
    public DbSet<Documento> Documentos => Set<Documento>();
    public DbSet<ConteudoDoDocumento> ConteudosDosDocumentos => Set<ConteudoDoDocumento>();
    public DbSet<Pagamento> Pagamentos => Set<Pagamento>();
    public DbSet<AcessoACondominio> Acessos => Set<AcessoACondominio>();
    public DbSet<TokenDeRenovacao> TokensDeRenovacao => Set<TokenDeRenovacao>();

    // Em SQLite, as propriedades DateTimeOffset são guardadas em formato binário (long).
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);

        // The provider is taken from the options this context was built with, so the same model
        // code gives different column types on SQLite and on other databases.
        if (Database.IsSqlite())
            configurationBuilder
                .Properties<DateTimeOffset>()
                .HaveConversion<Microsoft.EntityFrameworkCore.Storage.ValueConversion.DateTimeOffsetToBinaryConverter>();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // This runs before the loop so that the loop also sees entity types added by these
        // configuration classes.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(NordaFenDbContext).Assembly);

        // ToList takes a snapshot because Entity<T>() and Property() below change the model while
        // it is being walked.
        foreach (var entityType in modelBuilder.Model.GetEntityTypes().ToList())
        {
            if (typeof(IDeCondominio).IsAssignableFrom(entityType.ClrType))
                AplicarFiltroGenerico.MakeGenericMethod(entityType.ClrType).Invoke(this, [modelBuilder]);

            // Concorrência otimista com a coluna "xmin", só em PostgreSQL.
            if (Database.IsNpgsql() && typeof(Entidade).IsAssignableFrom(entityType.ClrType))
                AplicarConcorrenciaGenerico.MakeGenericMethod(entityType.ClrType).Invoke(null, [modelBuilder]);
        }
    }

    /// <summary>
    /// Each method is looked up once per process; the BindingFlags must match whether the method is
    /// an instance or a static member, or the lookup returns null.
    /// </summary>
    private static readonly MethodInfo AplicarFiltroGenerico =
        typeof(NordaFenDbContext).GetMethod(
            nameof(AplicarFiltroDeCondominio), BindingFlags.NonPublic | BindingFlags.Instance)!;

    private static readonly MethodInfo AplicarConcorrenciaGenerico =
        typeof(NordaFenDbContext).GetMethod(
            nameof(AplicarConcorrenciaOptimista), BindingFlags.NonPublic | BindingFlags.Static)!;

    /// <summary>
    /// xmin is a PostgreSQL system column, mapped here as a shadow uint row version. Updates and
    /// deletes then check it, and a change by another writer surfaces as a concurrency exception.
    /// </summary>
    private static void AplicarConcorrenciaOptimista<T>(ModelBuilder modelBuilder) where T : class =>
        modelBuilder.Entity<T>().Property<uint>("xmin").HasColumnName("xmin").IsRowVersion();

    // Filtra as linhas pelo condomínio atual.
    private void AplicarFiltroDeCondominio<T>(ModelBuilder modelBuilder) where T : class, IDeCondominio
    {
        // This builds e => e.CondominioId == this.CondominioAtualId by hand because T is only
        // known at run time through reflection. Queries on these types then return only rows of
        // the current condominio unless IgnoreQueryFilters is used.
        var parametro = Expression.Parameter(typeof(T), "e");
        modelBuilder.Entity<T>().HasQueryFilter(Expression.Lambda<Func<T, bool>>(
            Expression.Equal(
                Expression.Property(parametro, nameof(IDeCondominio.CondominioId)),
                Expression.Property(Expression.Constant(this), nameof(CondominioAtualId))),
            parametro));
    }
}
