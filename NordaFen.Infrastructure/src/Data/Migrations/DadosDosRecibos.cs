#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace NordaFen.Infrastructure.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(NordaFenDbContext))]
    [Migration("20260924093336_DadosDosRecibos")]
    public class DadosDosRecibos : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing payment rows simply get NULL and no default
            // value is needed. PostgreSQL rejects a write longer than 200 characters with an error
            // rather than truncating it. This length matches HasMaxLength(200) on Referente in the
            // target model, so EF sees no difference between the model and the database for this
            // column.
            migrationBuilder.AddColumn<string>(
                name: "referente",
                table: "pagamentos",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            // condominio_id serves as both the primary key and the foreign key, which makes the
            // relationship one-to-one: a condominium has zero or one row here. Every other column
            // is nullable, so a row can hold only its key and be filled in later. assinatura is
            // raw bytea with no size limit, and tipo_da_assinatura is a separate text of up to 20
            // characters stored beside it.
            migrationBuilder.CreateTable(
                name: "dados_dos_recibos",
                columns: table => new
                {
                    condominio_id = table.Column<Guid>(type: "uuid", nullable: false),
                    email = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    conta_bancaria = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    nome_do_administrador = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    assinatura = table.Column<byte[]>(type: "bytea", nullable: true),
                    tipo_da_assinatura = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true)
                },
                constraints: table =>
                {
                    // The key column is also the foreign key column, so this primary key index
                    // serves lookups by condominium and the cascade check from condominios. That
                    // is why no separate index on condominio_id is created.
                    table.PrimaryKey("pk_dados_dos_recibos", x => x.condominio_id);
                    // With Cascade, deleting a condominios row also deletes its receipt data in
                    // the same statement. The principal is condominios.id, so that table must
                    // already exist when this migration is applied.
                    table.ForeignKey(
                        name: "fk_dados_dos_recibos_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses Up. The two steps do not depend on each other, because no foreign key
            // links dados_dos_recibos to pagamentos. Dropping the table discards all stored
            // receipt data, including the signatures, and applying Up again recreates the table
            // empty.
            migrationBuilder.DropTable(
                name: "dados_dos_recibos");

            // Dropping the column discards every referente value already written. Rolling back and
            // forward again leaves all existing payments with NULL in the recreated column.
            migrationBuilder.DropColumn(
                name: "referente",
                table: "pagamentos");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // EF compares this description with the current model to work out what the next
            // migration must change, so it has to match the database exactly as Up leaves it.
            // MaxIdentifierLength 63 is the PostgreSQL limit on identifier length, and EF shortens
            // names that exceed it. The longest name declared here,
            // ix_pagamentos_condominio_id_ano_do_recibo_numero_do_recibo, has 58 characters, so no
            // name is shortened.
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.12")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Makes integer keys default to GENERATED BY DEFAULT AS IDENTITY, so PostgreSQL
            // assigns the value on insert unless one is supplied. Every other key in this model is
            // a Guid or composite, so only the int Id of the user claims entity is affected.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Claims get one row each and a database-assigned int key instead of a Guid. The
            // user_id index serves listing a user's claims and also the cascade from utilizadores,
            // which is declared in the relationship section further down.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<System.Guid>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    // Sets the identity strategy on this property directly. A property-level
                    // setting takes precedence over the model-wide default, so the claims key
                    // stays an identity column even if that default is changed.
                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<string>("ClaimType")
                        .HasColumnType("text")
                        .HasColumnName("claim_type");

                    b.Property<string>("ClaimValue")
                        .HasColumnType("text")
                        .HasColumnName("claim_value");

                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid")
                        .HasColumnName("user_id");

                    b.HasKey("Id")
                        .HasName("pk_utilizadores_claims");

                    b.HasIndex("UserId")
                        .HasDatabaseName("ix_utilizadores_claims_user_id");

                    // Passing (string)null as the schema places the table in the connection's
                    // default schema, as the other entity tables here do.
                    b.ToTable("utilizadores_claims", (string)null);
                });

            // External logins are keyed by (LoginProvider, ProviderKey), so one provider key
            // cannot be attached to two users: a second insert with the same pair fails.
            // ProviderDisplayName is optional text. The UserId index serves per-user listing and
            // the cascade check.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<System.Guid>", b =>
                {
                    b.Property<string>("LoginProvider")
                        .HasColumnType("text")
                        .HasColumnName("login_provider");

                    b.Property<string>("ProviderKey")
                        .HasColumnType("text")
                        .HasColumnName("provider_key");

                    b.Property<string>("ProviderDisplayName")
                        .HasColumnType("text")
                        .HasColumnName("provider_display_name");

                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid")
                        .HasColumnName("user_id");

                    b.HasKey("LoginProvider", "ProviderKey")
                        .HasName("pk_utilizadores_logins");

                    b.HasIndex("UserId")
                        .HasDatabaseName("ix_utilizadores_logins_user_id");

                    b.ToTable("utilizadores_logins", (string)null);
                });

            // Tokens are keyed by (UserId, LoginProvider, Name), so each user holds one value per
            // provider and name. Storing a new value for an existing triple must update the row,
            // not insert one. UserId leads the key, so the key index already serves per-user
            // lookups; that is why no separate UserId index is declared, unlike for claims and
            // logins.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<System.Guid>", b =>
                {
                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid")
                        .HasColumnName("user_id");

                    b.Property<string>("LoginProvider")
                        .HasColumnType("text")
                        .HasColumnName("login_provider");

                    b.Property<string>("Name")
                        .HasColumnType("text")
                        .HasColumnName("name");

                    b.Property<string>("Value")
                        .HasColumnType("text")
                        .HasColumnName("value");

                    b.HasKey("UserId", "LoginProvider", "Name")
                        .HasName("pk_utilizadores_tokens");

                    b.ToTable("utilizadores_tokens", (string)null);
                });

            // Hora is mapped to time without time zone, so only the clock time is stored, with no
            // offset. ConvocacaoUtilizada is a nullable integer, while Estado and Tipo are
            // non-nullable integers that default to 0 when unset in code. Local is required and
            // limited to 200 characters.
            modelBuilder.Entity("NordaFen.Domain.Assembleias.Assembleia", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<int?>("ConvocacaoUtilizada")
                        .HasColumnType("integer")
                        .HasColumnName("convocacao_utilizada");

                    b.Property<DateOnly>("Data")
                        .HasColumnType("date")
                        .HasColumnName("data");

                    b.Property<DateOnly>("DataDaConvocatoria")
                        .HasColumnType("date")
                        .HasColumnName("data_da_convocatoria");

                    b.Property<int>("Estado")
                        .HasColumnType("integer")
                        .HasColumnName("estado");

                    b.Property<TimeOnly>("Hora")
                        .HasColumnType("time without time zone")
                        .HasColumnName("hora");

                    b.Property<string>("Local")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("local");

                    b.Property<int>("Tipo")
                        .HasColumnType("integer")
                        .HasColumnName("tipo");

                    // xmin is the PostgreSQL system column holding the id of the transaction that
                    // last wrote the row; no migration creates it. As a concurrency token, EF adds
                    // the loaded xmin to the WHERE clause of each UPDATE and DELETE and reads it
                    // back afterwards. If another transaction changed the row in between, zero
                    // rows match and SaveChanges throws DbUpdateConcurrencyException. Every domain
                    // entity here that declares xmin behaves this way.
                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_assembleias");

                    // This index is not unique, so a condominium may hold several assemblies on
                    // the same date. Because CondominioId leads, the index serves queries that
                    // filter by condominium and then by date or a date range.
                    b.HasIndex("CondominioId", "Data")
                        .HasDatabaseName("ix_assembleias_condominio_id_data");

                    b.ToTable("assembleias", (string)null);
                });

            // Deliberations record their own NumeroDoPonto and MaioriaExigida next to the PontoId
            // reference. Texto is required and limited to 2000 characters; a longer value fails at
            // the database with an error.
            modelBuilder.Entity("NordaFen.Domain.Assembleias.Deliberacao", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid>("AssembleiaId")
                        .HasColumnType("uuid")
                        .HasColumnName("assembleia_id");

                    b.Property<int>("MaioriaExigida")
                        .HasColumnType("integer")
                        .HasColumnName("maioria_exigida");

                    b.Property<int>("NumeroDoPonto")
                        .HasColumnType("integer")
                        .HasColumnName("numero_do_ponto");

                    b.Property<Guid>("PontoId")
                        .HasColumnType("uuid")
                        .HasColumnName("ponto_id");

                    b.Property<string>("Texto")
                        .IsRequired()
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)")
                        .HasColumnName("texto");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_deliberacoes");

                    b.HasIndex("AssembleiaId")
                        .HasDatabaseName("ix_deliberacoes_assembleia_id");

                    // The unique PontoId index allows at most one deliberation per agenda point.
                    // Inserting a second deliberation for the same point fails with a unique
                    // violation.
                    b.HasIndex("PontoId")
                        .IsUnique()
                        .HasDatabaseName("ix_deliberacoes_ponto_id");

                    b.ToTable("deliberacoes", (string)null);
                });

            // Agenda points belong to one assembly. Assunto is required and limited to 500
            // characters. Numero and MaioriaExigida are plain integers with no range enforced at
            // the database.
            modelBuilder.Entity("NordaFen.Domain.Assembleias.PontoDaOrdemDeTrabalhos", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid>("AssembleiaId")
                        .HasColumnType("uuid")
                        .HasColumnName("assembleia_id");

                    b.Property<string>("Assunto")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)")
                        .HasColumnName("assunto");

                    b.Property<int>("MaioriaExigida")
                        .HasColumnType("integer")
                        .HasColumnName("maioria_exigida");

                    b.Property<int>("Numero")
                        .HasColumnType("integer")
                        .HasColumnName("numero");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_pontos_da_ordem_de_trabalhos");

                    // Numbers cannot repeat within an assembly. PostgreSQL checks this index after
                    // each row, so swapping two points' numbers, for example 1 and 2, fails unless
                    // one of them first moves to a free number such as 3.
                    b.HasIndex("AssembleiaId", "Numero")
                        .IsUnique()
                        .HasDatabaseName("ix_pontos_da_ordem_de_trabalhos_assembleia_id_numero");

                    b.ToTable("pontos_da_ordem_de_trabalhos", (string)null);
                });

            // A presence row carries its own Designacao (up to 50 characters) and Permilagem next
            // to FracaoId. PorProcuracao is a plain boolean flag on the row.
            modelBuilder.Entity("NordaFen.Domain.Assembleias.Presenca", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid>("AssembleiaId")
                        .HasColumnType("uuid")
                        .HasColumnName("assembleia_id");

                    b.Property<string>("Designacao")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)")
                        .HasColumnName("designacao");

                    b.Property<Guid>("FracaoId")
                        .HasColumnType("uuid")
                        .HasColumnName("fracao_id");

                    // numeric(8,4) holds four integer digits and four decimals, so the largest
                    // value is 9999.9999. PostgreSQL rounds extra decimals on input: 12.34567 is
                    // stored as 12.3457. A value of 10000 or more fails with a numeric field
                    // overflow.
                    b.Property<decimal>("Permilagem")
                        .HasPrecision(8, 4)
                        .HasColumnType("numeric(8,4)")
                        .HasColumnName("permilagem");

                    b.Property<bool>("PorProcuracao")
                        .HasColumnType("boolean")
                        .HasColumnName("por_procuracao");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_presencas");

                    // The composite unique index below leads with AssembleiaId, so it cannot serve
                    // searches by fraction alone. This separate index covers those searches and
                    // the Restrict check made when a fraction is deleted.
                    b.HasIndex("FracaoId")
                        .HasDatabaseName("ix_presencas_fracao_id");

                    // Each fraction can have at most one presence per assembly. Registering the
                    // same fraction twice for one assembly fails with a unique violation.
                    b.HasIndex("AssembleiaId", "FracaoId")
                        .IsUnique()
                        .HasDatabaseName("ix_presencas_assembleia_id_fracao_id");

                    b.ToTable("presencas", (string)null);
                });

            // A vote stores Sentido as an integer, along with its own Designacao and Permilagem,
            // using the same limits as on presences and fractions.
            modelBuilder.Entity("NordaFen.Domain.Assembleias.Voto", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid>("DeliberacaoId")
                        .HasColumnType("uuid")
                        .HasColumnName("deliberacao_id");

                    b.Property<string>("Designacao")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)")
                        .HasColumnName("designacao");

                    b.Property<Guid>("FracaoId")
                        .HasColumnType("uuid")
                        .HasColumnName("fracao_id");

                    b.Property<decimal>("Permilagem")
                        .HasPrecision(8, 4)
                        .HasColumnType("numeric(8,4)")
                        .HasColumnName("permilagem");

                    b.Property<int>("Sentido")
                        .HasColumnType("integer")
                        .HasColumnName("sentido");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_votos");

                    // Each fraction can cast at most one vote per deliberation. Changing a vote
                    // means updating the existing row; inserting a second row for the same pair is
                    // rejected.
                    b.HasIndex("DeliberacaoId", "FracaoId")
                        .IsUnique()
                        .HasDatabaseName("ix_votos_deliberacao_id_fracao_id");

                    b.ToTable("votos", (string)null);
                });

            // DataDeArranque and DataDeConstituicao are optional dates. Morada (up to 400
            // characters) and Nome (up to 200) are required. Iban and Nif are optional, with
            // PostgreSQL rejecting values longer than 34 and 9 characters respectively.
            modelBuilder.Entity("NordaFen.Domain.Condominios.Condominio", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<DateOnly?>("DataDeArranque")
                        .HasColumnType("date")
                        .HasColumnName("data_de_arranque");

                    b.Property<DateOnly?>("DataDeConstituicao")
                        .HasColumnType("date")
                        .HasColumnName("data_de_constituicao");

                    b.Property<string>("Iban")
                        .HasMaxLength(34)
                        .HasColumnType("character varying(34)")
                        .HasColumnName("iban");

                    b.Property<string>("Morada")
                        .IsRequired()
                        .HasMaxLength(400)
                        .HasColumnType("character varying(400)")
                        .HasColumnName("morada");

                    b.Property<string>("Nif")
                        .HasMaxLength(9)
                        .HasColumnType("character varying(9)")
                        .HasColumnName("nif");

                    b.Property<string>("Nome")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("nome");

                    // numeric(5,4) leaves one integer digit and four decimals, so values range up
                    // to 9.9999. A value of 0.1 is stored as 0.1000, while 10 fails with a numeric
                    // field overflow.
                    b.Property<decimal>("PercentagemFundoReserva")
                        .HasPrecision(5, 4)
                        .HasColumnType("numeric(5,4)")
                        .HasColumnName("percentagem_fundo_reserva");

                    b.Property<int>("Regime")
                        .HasColumnType("integer")
                        .HasColumnName("regime");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_condominios");

                    // The filter keeps rows with no Nif out of the index. As a result, any number
                    // of condominiums may lack a Nif, but two with the same non-null Nif conflict.
                    b.HasIndex("Nif")
                        .IsUnique()
                        .HasDatabaseName("ix_condominios_nif")
                        .HasFilter("nif IS NOT NULL");

                    b.ToTable("condominios", (string)null);
                });

            // An account row stores its Tipo and a SaldoInicial in numeric(12,2). That type has
            // ten integer digits and two decimals, so the largest value is 9999999999.99.
            modelBuilder.Entity("NordaFen.Domain.Condominios.Conta", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<decimal>("SaldoInicial")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("saldo_inicial");

                    b.Property<int>("Tipo")
                        .HasColumnType("integer")
                        .HasColumnName("tipo");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_contas");

                    // A condominium can hold at most one account of each Tipo. Adding a second
                    // account of a type it already has fails with a unique violation.
                    b.HasIndex("CondominioId", "Tipo")
                        .IsUnique()
                        .HasDatabaseName("ix_contas_condominio_id_tipo");

                    b.ToTable("contas", (string)null);
                });

            // A fraction stores its Permilagem in numeric(8,4), an optional Andar of up to 30
            // characters, a required Designacao of up to 50, and an AderenteAoSeguro flag.
            modelBuilder.Entity("NordaFen.Domain.Condominios.Fracao", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<bool>("AderenteAoSeguro")
                        .HasColumnType("boolean")
                        .HasColumnName("aderente_ao_seguro");

                    b.Property<string>("Andar")
                        .HasMaxLength(30)
                        .HasColumnType("character varying(30)")
                        .HasColumnName("andar");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<string>("Designacao")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)")
                        .HasColumnName("designacao");

                    b.Property<decimal>("Permilagem")
                        .HasPrecision(8, 4)
                        .HasColumnType("numeric(8,4)")
                        .HasColumnName("permilagem");

                    b.Property<int>("Tipo")
                        .HasColumnType("integer")
                        .HasColumnName("tipo");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_fracoes");

                    // Designations are unique within a condominium. The comparison is
                    // case-sensitive under PostgreSQL's default collation, so two designations
                    // differing only in letter case are both accepted.
                    b.HasIndex("CondominioId", "Designacao")
                        .IsUnique()
                        .HasDatabaseName("ix_fracoes_condominio_id_designacao");

                    b.ToTable("fracoes", (string)null);
                });

            // Ownership links a fraction to a condomino over a period. Desde is required, and a
            // null Ate marks the period as still open.
            modelBuilder.Entity("NordaFen.Domain.Condominios.Titularidade", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<DateOnly?>("Ate")
                        .HasColumnType("date")
                        .HasColumnName("ate");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<Guid>("CondominoId")
                        .HasColumnType("uuid")
                        .HasColumnName("condomino_id");

                    b.Property<DateOnly>("Desde")
                        .HasColumnType("date")
                        .HasColumnName("desde");

                    b.Property<Guid>("FracaoId")
                        .HasColumnType("uuid")
                        .HasColumnName("fracao_id");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_titularidades");

                    // This index serves lookups of a condomino's ownerships and the Restrict check
                    // made when a condomino is deleted.
                    b.HasIndex("CondominoId")
                        .HasDatabaseName("ix_titularidades_condomino_id");

                    // The filter indexes only open rows (ate IS NULL), so a fraction can have at
                    // most one current owner. Before a new open ownership is written for a
                    // fraction, the current one must be given an Ate date, or the insert fails.
                    b.HasIndex("FracaoId")
                        .IsUnique()
                        .HasDatabaseName("ix_titularidades_em_curso")
                        .HasFilter("ate IS NULL");

                    // Two ownerships of the same fraction cannot start on the same Desde date,
                    // whether or not they are closed.
                    b.HasIndex("FracaoId", "Desde")
                        .IsUnique()
                        .HasDatabaseName("ix_titularidades_fracao_id_desde");

                    b.ToTable("titularidades", (string)null);
                });

            // Quota values apply from their Desde date. Quota and FundoDeReserva each use
            // numeric(12,2), with a maximum of 9999999999.99.
            modelBuilder.Entity("NordaFen.Domain.Condominios.ValorDeQuota", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<DateOnly>("Desde")
                        .HasColumnType("date")
                        .HasColumnName("desde");

                    b.Property<decimal>("FundoDeReserva")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("fundo_de_reserva");

                    b.Property<decimal>("Quota")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("quota");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_valores_de_quota");

                    // A condominium can have at most one quota value per Desde date. Recording a
                    // second value for the same date must update the existing row instead of
                    // inserting a new one.
                    b.HasIndex("CondominioId", "Desde")
                        .IsUnique()
                        .HasDatabaseName("ix_valores_de_quota_condominio_id_desde");

                    b.ToTable("valores_de_quota", (string)null);
                });

            // Condomino rows are scoped to one condominium. Nome is required; Contacto, Email,
            // Iban and Nif are optional, with lengths capped at 60, 200, 34 and 9 characters
            // respectively.
            modelBuilder.Entity("NordaFen.Domain.Condominos.Condomino", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<string>("Contacto")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)")
                        .HasColumnName("contacto");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("email");

                    b.Property<string>("Iban")
                        .HasMaxLength(34)
                        .HasColumnType("character varying(34)")
                        .HasColumnName("iban");

                    b.Property<string>("Nif")
                        .HasMaxLength(9)
                        .HasColumnType("character varying(9)")
                        .HasColumnName("nif");

                    b.Property<string>("Nome")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("nome");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_condominos");

                    // Nif is unique only within one condominium and only when present. The same
                    // Nif may therefore appear in different condominiums, and any number of
                    // condomino rows may have no Nif.
                    b.HasIndex("CondominioId", "Nif")
                        .IsUnique()
                        .HasDatabaseName("ix_condominos_condominio_id_nif")
                        .HasFilter("nif IS NOT NULL");

                    b.ToTable("condominos", (string)null);
                });

            // An emission row records the month it covers (Ano, Mes), its issue and due dates, how
            // many charges it produced, and money totals in numeric(12,2).
            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.EmissaoDeQuotas", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<int>("Ano")
                        .HasColumnType("integer")
                        .HasColumnName("ano");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<DateOnly>("DataDeEmissao")
                        .HasColumnType("date")
                        .HasColumnName("data_de_emissao");

                    b.Property<DateOnly>("DataDeVencimento")
                        .HasColumnType("date")
                        .HasColumnName("data_de_vencimento");

                    b.Property<int>("Mes")
                        .HasColumnType("integer")
                        .HasColumnName("mes");

                    b.Property<int>("NumeroDeEncargos")
                        .HasColumnType("integer")
                        .HasColumnName("numero_de_encargos");

                    b.Property<decimal>("OrcamentoMensal")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("orcamento_mensal");

                    b.Property<decimal>("TotalFundoDeReserva")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("total_fundo_de_reserva");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_emissoes_de_quotas");

                    // A condominium can have at most one emission per year and month. A second
                    // emission for the same Ano and Mes fails with a unique violation.
                    b.HasIndex("CondominioId", "Ano", "Mes")
                        .IsUnique()
                        .HasDatabaseName("ix_emissoes_de_quotas_condominio_id_ano_mes");

                    b.ToTable("emissoes_de_quotas", (string)null);
                });

            // Charges may point to an emission, an annual insurance and an advancing payment
            // through three nullable ids. Ano and Mes are also nullable, so charges unrelated to a
            // month can exist. Valor and ValorLiquidado both use numeric(12,2), and Anulado and
            // DeAbertura are plain flags.
            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.Encargo", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<int?>("Ano")
                        .HasColumnType("integer")
                        .HasColumnName("ano");

                    b.Property<Guid?>("AntecipadoPorId")
                        .HasColumnType("uuid")
                        .HasColumnName("antecipado_por_id");

                    b.Property<bool>("Anulado")
                        .HasColumnType("boolean")
                        .HasColumnName("anulado");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<DateOnly>("DataDeEmissao")
                        .HasColumnType("date")
                        .HasColumnName("data_de_emissao");

                    b.Property<DateOnly>("DataDeVencimento")
                        .HasColumnType("date")
                        .HasColumnName("data_de_vencimento");

                    b.Property<bool>("DeAbertura")
                        .HasColumnType("boolean")
                        .HasColumnName("de_abertura");

                    b.Property<string>("Descricao")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("descricao");

                    b.Property<Guid?>("EmissaoId")
                        .HasColumnType("uuid")
                        .HasColumnName("emissao_id");

                    b.Property<Guid>("FracaoId")
                        .HasColumnType("uuid")
                        .HasColumnName("fracao_id");

                    b.Property<int?>("Mes")
                        .HasColumnType("integer")
                        .HasColumnName("mes");

                    b.Property<Guid?>("SeguroId")
                        .HasColumnType("uuid")
                        .HasColumnName("seguro_id");

                    b.Property<int>("Tipo")
                        .HasColumnType("integer")
                        .HasColumnName("tipo");

                    b.Property<decimal>("Valor")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("valor");

                    b.Property<decimal>("ValorLiquidado")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("valor_liquidado");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_encargos");

                    // Each nullable foreign key has its own index, so the Restrict checks made
                    // when a payment, emission or insurance is deleted do not have to scan all of
                    // encargos.
                    b.HasIndex("AntecipadoPorId")
                        .HasDatabaseName("ix_encargos_antecipado_por_id");

                    b.HasIndex("EmissaoId")
                        .HasDatabaseName("ix_encargos_emissao_id");

                    b.HasIndex("FracaoId")
                        .HasDatabaseName("ix_encargos_fracao_id");

                    b.HasIndex("SeguroId")
                        .HasDatabaseName("ix_encargos_seguro_id");

                    // Because this index leads with CondominioId and FracaoId, it serves
                    // per-fraction queries that filter or order by DataDeVencimento. It is not
                    // unique, so several charges may fall due on the same day.
                    b.HasIndex("CondominioId", "FracaoId", "DataDeVencimento")
                        .HasDatabaseName("ix_encargos_condominio_id_fracao_id_data_de_vencimento");

                    b.ToTable("encargos", (string)null);
                });

            // An allocation links one payment to one charge with a Valor. It has no Id of its own
            // and no xmin, so updates carry no concurrency check.
            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.Imputacao", b =>
                {
                    b.Property<Guid>("PagamentoId")
                        .HasColumnType("uuid")
                        .HasColumnName("pagamento_id");

                    b.Property<Guid>("EncargoId")
                        .HasColumnType("uuid")
                        .HasColumnName("encargo_id");

                    b.Property<decimal>("Valor")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("valor");

                    // The composite key allows only one row per payment-charge pair. Allocating
                    // more of the same payment to the same charge means changing Valor on the
                    // existing row.
                    b.HasKey("PagamentoId", "EncargoId")
                        .HasName("pk_imputacoes");

                    // The key leads with PagamentoId, so this index is what serves lookups by
                    // charge and the Restrict check made when a charge is deleted.
                    b.HasIndex("EncargoId")
                        .HasDatabaseName("ix_imputacoes_encargo_id");

                    b.ToTable("imputacoes", (string)null);
                });

            // A payment carries optional receipt numbering (AnoDoRecibo, NumeroDoRecibo),
            // correction dates, annulment data, and an optional payer given either as PagadorId or
            // as free-text NomeDoPagador and NifDoPagador.
            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.Pagamento", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<int?>("AnoDoRecibo")
                        .HasColumnType("integer")
                        .HasColumnName("ano_do_recibo");

                    b.Property<bool>("Anulado")
                        .HasColumnType("boolean")
                        .HasColumnName("anulado");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<int>("Conta")
                        .HasColumnType("integer")
                        .HasColumnName("conta");

                    b.Property<DateOnly>("Data")
                        .HasColumnType("date")
                        .HasColumnName("data");

                    b.Property<DateOnly?>("DataCorrigidaEm")
                        .HasColumnType("date")
                        .HasColumnName("data_corrigida_em");

                    b.Property<DateOnly?>("DataOriginal")
                        .HasColumnType("date")
                        .HasColumnName("data_original");

                    b.Property<bool>("DeAbertura")
                        .HasColumnType("boolean")
                        .HasColumnName("de_abertura");

                    b.Property<Guid>("FracaoId")
                        .HasColumnType("uuid")
                        .HasColumnName("fracao_id");

                    b.Property<int>("Modo")
                        .HasColumnType("integer")
                        .HasColumnName("modo");

                    b.Property<string>("MotivoDaAnulacao")
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)")
                        .HasColumnName("motivo_da_anulacao");

                    b.Property<string>("NifDoPagador")
                        .HasMaxLength(9)
                        .HasColumnType("character varying(9)")
                        .HasColumnName("nif_do_pagador");

                    b.Property<string>("NomeDoPagador")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("nome_do_pagador");

                    b.Property<int?>("NumeroDoRecibo")
                        .HasColumnType("integer")
                        .HasColumnName("numero_do_recibo");

                    b.Property<Guid?>("PagadorId")
                        .HasColumnType("uuid")
                        .HasColumnName("pagador_id");

                    b.Property<string>("Referencia")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)")
                        .HasColumnName("referencia");

                    // This property matches the column added in Up: optional, with a maximum of
                    // 200 characters.
                    b.Property<string>("Referente")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("referente");

                    b.Property<decimal>("Valor")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("valor");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_pagamentos");

                    b.HasIndex("FracaoId")
                        .HasDatabaseName("ix_pagamentos_fracao_id");

                    b.HasIndex("PagadorId")
                        .HasDatabaseName("ix_pagamentos_pagador_id");

                    // PostgreSQL treats NULLs as distinct in unique indexes. Any number of
                    // payments without a receipt year or number can therefore coexist, while two
                    // payments of one condominium with the same year and number 12 conflict.
                    // Receipt numbers can repeat across years and across condominiums.
                    b.HasIndex("CondominioId", "AnoDoRecibo", "NumeroDoRecibo")
                        .IsUnique()
                        .HasDatabaseName("ix_pagamentos_condominio_id_ano_do_recibo_numero_do_recibo");

                    // This index serves per-fraction queries over payment dates within a
                    // condominium. It is not unique, so several payments may share a date.
                    b.HasIndex("CondominioId", "FracaoId", "Data")
                        .HasDatabaseName("ix_pagamentos_condominio_id_fracao_id_data");

                    b.ToTable("pagamentos", (string)null);
                });

            // An annual insurance records its year, dates, total value in numeric(12,2), and the
            // number of charges it produced.
            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.SeguroAnual", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<int>("Ano")
                        .HasColumnType("integer")
                        .HasColumnName("ano");

                    b.Property<bool>("Anulado")
                        .HasColumnType("boolean")
                        .HasColumnName("anulado");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<DateOnly>("DataDeEmissao")
                        .HasColumnType("date")
                        .HasColumnName("data_de_emissao");

                    b.Property<DateOnly>("DataDeVencimento")
                        .HasColumnType("date")
                        .HasColumnName("data_de_vencimento");

                    b.Property<int>("NumeroDeEncargos")
                        .HasColumnType("integer")
                        .HasColumnName("numero_de_encargos");

                    b.Property<decimal>("ValorTotal")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("valor_total");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_seguros_anuais");

                    // Only rows that are not annulled are indexed, so a condominium can have at
                    // most one live insurance per Ano. Once a row is marked anulado, another
                    // insurance for the same year can be inserted.
                    b.HasIndex("CondominioId", "Ano")
                        .IsUnique()
                        .HasDatabaseName("ix_seguros_anuais_condominio_id_ano")
                        .HasFilter("NOT anulado");

                    b.ToTable("seguros_anuais", (string)null);
                });

            // An expense requires a supplier and may have a budget line (RubricaId). Paga and
            // DataDePagamento are stored independently, so nothing at the database level ties one
            // to the other.
            modelBuilder.Entity("NordaFen.Domain.Despesas.Despesa", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<bool>("Anulada")
                        .HasColumnType("boolean")
                        .HasColumnName("anulada");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<DateOnly>("Data")
                        .HasColumnType("date")
                        .HasColumnName("data");

                    b.Property<DateOnly?>("DataDePagamento")
                        .HasColumnType("date")
                        .HasColumnName("data_de_pagamento");

                    b.Property<string>("Descricao")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("character varying(300)")
                        .HasColumnName("descricao");

                    b.Property<string>("Documento")
                        .HasMaxLength(60)
                        .HasColumnType("character varying(60)")
                        .HasColumnName("documento");

                    b.Property<Guid>("FornecedorId")
                        .HasColumnType("uuid")
                        .HasColumnName("fornecedor_id");

                    b.Property<bool>("Paga")
                        .HasColumnType("boolean")
                        .HasColumnName("paga");

                    b.Property<Guid?>("RubricaId")
                        .HasColumnType("uuid")
                        .HasColumnName("rubrica_id");

                    b.Property<decimal>("Valor")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("valor");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_despesas");

                    b.HasIndex("FornecedorId")
                        .HasDatabaseName("ix_despesas_fornecedor_id");

                    b.HasIndex("RubricaId")
                        .HasDatabaseName("ix_despesas_rubrica_id");

                    // This index serves listing a condominium's expenses by date or date range. It
                    // is not unique.
                    b.HasIndex("CondominioId", "Data")
                        .HasDatabaseName("ix_despesas_condominio_id_data");

                    b.ToTable("despesas", (string)null);
                });

            // A supplier row carries an Activo flag and optional contact fields, with lengths
            // capped at 200, 9 and 40 characters.
            modelBuilder.Entity("NordaFen.Domain.Despesas.Fornecedor", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<bool>("Activo")
                        .HasColumnType("boolean")
                        .HasColumnName("activo");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("email");

                    b.Property<string>("Nif")
                        .HasMaxLength(9)
                        .HasColumnType("character varying(9)")
                        .HasColumnName("nif");

                    b.Property<string>("Nome")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("nome");

                    b.Property<string>("Telefone")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)")
                        .HasColumnName("telefone");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_fornecedores");

                    // Supplier names are unique within a condominium, with case-sensitive
                    // comparison, so a name differing only in letter case is accepted as a
                    // separate supplier.
                    b.HasIndex("CondominioId", "Nome")
                        .IsUnique()
                        .HasDatabaseName("ix_fornecedores_condominio_id_nome");

                    b.ToTable("fornecedores", (string)null);
                });

            // A budget stores Estado as an integer and an optional DataDeAprovacao.
            modelBuilder.Entity("NordaFen.Domain.Orcamentos.Orcamento", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<int>("Ano")
                        .HasColumnType("integer")
                        .HasColumnName("ano");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<DateOnly?>("DataDeAprovacao")
                        .HasColumnType("date")
                        .HasColumnName("data_de_aprovacao");

                    b.Property<int>("Estado")
                        .HasColumnType("integer")
                        .HasColumnName("estado");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_orcamentos");

                    // A condominium can have at most one budget per Ano. Creating another budget
                    // for the same year fails with a unique violation.
                    b.HasIndex("CondominioId", "Ano")
                        .IsUnique()
                        .HasDatabaseName("ix_orcamentos_condominio_id_ano");

                    b.ToTable("orcamentos", (string)null);
                });

            // A budget line stores a required Descricao of up to 200 characters and a ValorAnual
            // in numeric(12,2).
            modelBuilder.Entity("NordaFen.Domain.Orcamentos.RubricaDoOrcamento", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<string>("Descricao")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("descricao");

                    b.Property<Guid>("OrcamentoId")
                        .HasColumnType("uuid")
                        .HasColumnName("orcamento_id");

                    b.Property<decimal>("ValorAnual")
                        .HasPrecision(12, 2)
                        .HasColumnType("numeric(12,2)")
                        .HasColumnName("valor_anual");

                    b.Property<uint>("xmin")
                        .ValueGeneratedOnAddOrUpdate()
                        .IsConcurrencyToken()
                        .HasColumnType("xid")
                        .HasColumnName("xmin");

                    b.HasKey("Id")
                        .HasName("pk_rubricas_do_orcamento");

                    // Descriptions are unique within one budget, so the same description can be
                    // reused in another year's budget.
                    b.HasIndex("OrcamentoId", "Descricao")
                        .IsUnique()
                        .HasDatabaseName("ix_rubricas_do_orcamento_orcamento_id_descricao");

                    b.ToTable("rubricas_do_orcamento", (string)null);
                });

            // This entity grants a user a role (Papel, stored as an integer) in a condominium. Its
            // composite key allows only one row, and therefore one role, per user per condominium.
            modelBuilder.Entity("NordaFen.Infrastructure.Autenticacao.AcessoACondominio", b =>
                {
                    b.Property<Guid>("UtilizadorId")
                        .HasColumnType("uuid")
                        .HasColumnName("utilizador_id");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<int>("Papel")
                        .HasColumnType("integer")
                        .HasColumnName("papel");

                    b.HasKey("UtilizadorId", "CondominioId")
                        .HasName("pk_acessos_a_condominios");

                    // The key leads with UtilizadorId, so this index is what serves listing a
                    // condominium's users and the cascade from condominios.
                    b.HasIndex("CondominioId")
                        .HasDatabaseName("ix_acessos_a_condominios_condominio_id");

                    b.ToTable("acessos_a_condominios", (string)null);
                });

            // Refresh tokens record when they were created, when they expire and when they were
            // revoked, using timestamp with time zone. Npgsql writes a DateTimeOffset to that type
            // only when the offset is zero, so values must be in UTC. CondominioId, Papel and
            // SubstituidoPor are optional.
            modelBuilder.Entity("NordaFen.Infrastructure.Autenticacao.TokenDeRenovacao", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<Guid?>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<DateTimeOffset>("Criado")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("criado");

                    b.Property<DateTimeOffset>("Expira")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("expira");

                    b.Property<string>("Papel")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)")
                        .HasColumnName("papel");

                    b.Property<string>("Resumo")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("resumo");

                    b.Property<DateTimeOffset?>("Revogado")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("revogado");

                    b.Property<Guid?>("SubstituidoPor")
                        .HasColumnType("uuid")
                        .HasColumnName("substituido_por");

                    b.Property<Guid>("UtilizadorId")
                        .HasColumnType("uuid")
                        .HasColumnName("utilizador_id");

                    b.HasKey("Id")
                        .HasName("pk_tokens_de_renovacao");

                    // This index lets queries that filter or order by expiry time avoid scanning
                    // the whole table.
                    b.HasIndex("Expira")
                        .HasDatabaseName("ix_tokens_de_renovacao_expira");

                    // Resumo is required, limited to 64 characters and unique, so two tokens
                    // cannot share the same value. A lookup by Resumo returns at most one row.
                    b.HasIndex("Resumo")
                        .IsUnique()
                        .HasDatabaseName("ix_tokens_de_renovacao_resumo");

                    b.HasIndex("UtilizadorId")
                        .HasDatabaseName("ix_tokens_de_renovacao_utilizador_id");

                    b.ToTable("tokens_de_renovacao", (string)null);
                });

            // The user entity has the standard identity columns plus a required Nome. There is no
            // xmin here: concurrency is checked through ConcurrencyStamp instead.
            modelBuilder.Entity("NordaFen.Infrastructure.Autenticacao.Utilizador", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<int>("AccessFailedCount")
                        .HasColumnType("integer")
                        .HasColumnName("access_failed_count");

                    // As a concurrency token, ConcurrencyStamp is included in the WHERE clause of
                    // UPDATE and DELETE. A stale stamp therefore matches no row, and SaveChanges
                    // throws DbUpdateConcurrencyException.
                    b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken()
                        .HasColumnType("text")
                        .HasColumnName("concurrency_stamp");

                    b.Property<string>("Email")
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("email");

                    b.Property<bool>("EmailConfirmed")
                        .HasColumnType("boolean")
                        .HasColumnName("email_confirmed");

                    b.Property<bool>("LockoutEnabled")
                        .HasColumnType("boolean")
                        .HasColumnName("lockout_enabled");

                    b.Property<DateTimeOffset?>("LockoutEnd")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("lockout_end");

                    b.Property<string>("Nome")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("nome");

                    b.Property<string>("NormalizedEmail")
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("normalized_email");

                    b.Property<string>("NormalizedUserName")
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("normalized_user_name");

                    b.Property<string>("PasswordHash")
                        .HasColumnType("text")
                        .HasColumnName("password_hash");

                    b.Property<string>("PhoneNumber")
                        .HasColumnType("text")
                        .HasColumnName("phone_number");

                    b.Property<bool>("PhoneNumberConfirmed")
                        .HasColumnType("boolean")
                        .HasColumnName("phone_number_confirmed");

                    b.Property<string>("SecurityStamp")
                        .HasColumnType("text")
                        .HasColumnName("security_stamp");

                    b.Property<bool>("TwoFactorEnabled")
                        .HasColumnType("boolean")
                        .HasColumnName("two_factor_enabled");

                    b.Property<string>("UserName")
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("user_name");

                    b.HasKey("Id")
                        .HasName("pk_utilizadores");

                    // The normalized email index is not unique, so the database itself allows two
                    // users to share an email address.
                    b.HasIndex("NormalizedEmail")
                        .HasDatabaseName("ix_utilizadores_email_normalizado");

                    // Normalized user names are unique. Registering a second user whose normalized
                    // name already exists fails at the database.
                    b.HasIndex("NormalizedUserName")
                        .IsUnique()
                        .HasDatabaseName("ix_utilizadores_nome_normalizado");

                    b.ToTable("utilizadores", (string)null);
                });

            // This mirrors the table created in Up, with the same column types and lengths, and
            // has no concurrency token. Keeping the two in agreement stops the next migration from
            // proposing changes to them.
            modelBuilder.Entity("NordaFen.Infrastructure.Recibos.DadosDosRecibos", b =>
                {
                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<byte[]>("Assinatura")
                        .HasColumnType("bytea")
                        .HasColumnName("assinatura");

                    b.Property<string>("ContaBancaria")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("conta_bancaria");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("email");

                    b.Property<string>("NomeDoAdministrador")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("nome_do_administrador");

                    b.Property<string>("TipoDaAssinatura")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)")
                        .HasColumnName("tipo_da_assinatura");

                    b.HasKey("CondominioId")
                        .HasName("pk_dados_dos_recibos");

                    b.ToTable("dados_dos_recibos", (string)null);
                });

            // Receipt PDFs are keyed by PagamentoId, so each payment has at most one row here.
            // Original is required, while the Anulado and Corrigido documents are optional, each
            // paired with its own timestamp.
            modelBuilder.Entity("NordaFen.Infrastructure.Recibos.PdfDoRecibo", b =>
                {
                    b.Property<Guid>("PagamentoId")
                        .HasColumnType("uuid")
                        .HasColumnName("pagamento_id");

                    b.Property<byte[]>("Anulado")
                        .HasColumnType("bytea")
                        .HasColumnName("anulado");

                    b.Property<DateTimeOffset?>("AnuladoEm")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("anulado_em");

                    b.Property<Guid>("CondominioId")
                        .HasColumnType("uuid")
                        .HasColumnName("condominio_id");

                    b.Property<byte[]>("Corrigido")
                        .HasColumnType("bytea")
                        .HasColumnName("corrigido");

                    b.Property<DateTimeOffset?>("CorrigidoEm")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("corrigido_em");

                    b.Property<DateTimeOffset>("EmitidoEm")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("emitido_em");

                    b.Property<byte[]>("Original")
                        .IsRequired()
                        .HasColumnType("bytea")
                        .HasColumnName("original");

                    b.HasKey("PagamentoId")
                        .HasName("pk_pdfs_dos_recibos");

                    b.ToTable("pdfs_dos_recibos", (string)null);
                });

            // The relationship section comes after every entity has been declared, because HasOne
            // and WithMany refer to the other entities by their full names. A null navigation name
            // means the dependent class has no reference property to its principal.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<System.Guid>", b =>
                {
                    // Deleting a user deletes that user's claims; each claim requires an existing
                    // user.
                    b.HasOne("NordaFen.Infrastructure.Autenticacao.Utilizador", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_utilizadores_claims_asp_net_users_user_id");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<System.Guid>", b =>
                {
                    // Logins cascade from their user in the same way, so removing a user also
                    // removes all of the user's external logins.
                    b.HasOne("NordaFen.Infrastructure.Autenticacao.Utilizador", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_utilizadores_logins_utilizadores_user_id");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<System.Guid>", b =>
                {
                    // Stored tokens also cascade from their user and require one.
                    b.HasOne("NordaFen.Infrastructure.Autenticacao.Utilizador", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_utilizadores_tokens_utilizadores_user_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Assembleias.Deliberacao", b =>
                {
                    // Deleting an assembly deletes its deliberations. Through the vote
                    // relationship below, that in turn deletes the deliberations' votes.
                    b.HasOne("NordaFen.Domain.Assembleias.Assembleia", null)
                        .WithMany("Deliberacoes")
                        .HasForeignKey("AssembleiaId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_deliberacoes_assembleias_assembleia_id");

                    // Restrict means an agenda point that still has a deliberation cannot be
                    // deleted on its own: the DELETE fails until the deliberation is removed.
                    b.HasOne("NordaFen.Domain.Assembleias.PontoDaOrdemDeTrabalhos", null)
                        .WithMany()
                        .HasForeignKey("PontoId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired()
                        .HasConstraintName("fk_deliberacoes_ponto_da_ordem_de_trabalhos_ponto_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Assembleias.PontoDaOrdemDeTrabalhos", b =>
                {
                    // Agenda points are deleted along with their assembly.
                    b.HasOne("NordaFen.Domain.Assembleias.Assembleia", null)
                        .WithMany("Pontos")
                        .HasForeignKey("AssembleiaId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_pontos_da_ordem_de_trabalhos_assembleias_assembleia_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Assembleias.Presenca", b =>
                {
                    // Presences are deleted along with their assembly.
                    b.HasOne("NordaFen.Domain.Assembleias.Assembleia", null)
                        .WithMany("Presencas")
                        .HasForeignKey("AssembleiaId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_presencas_assembleias_assembleia_id");

                    // A fraction with recorded presences cannot be deleted; the Restrict rule
                    // makes the DELETE fail.
                    b.HasOne("NordaFen.Domain.Condominios.Fracao", null)
                        .WithMany()
                        .HasForeignKey("FracaoId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired()
                        .HasConstraintName("fk_presencas_fracoes_fracao_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Assembleias.Voto", b =>
                {
                    // Votes are deleted along with their deliberation.
                    b.HasOne("NordaFen.Domain.Assembleias.Deliberacao", null)
                        .WithMany("Votos")
                        .HasForeignKey("DeliberacaoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_votos_deliberacoes_deliberacao_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Condominios.Conta", b =>
                {
                    // Accounts are deleted along with their condominium.
                    b.HasOne("NordaFen.Domain.Condominios.Condominio", null)
                        .WithMany("Contas")
                        .HasForeignKey("CondominioId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_contas_condominios_condominio_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Condominios.Fracao", b =>
                {
                    // Deleting a condominium deletes its fractions. That cascade stops at the
                    // Restrict links on fractions, however: a condominium whose fractions have
                    // presences, charges or payments cannot be deleted.
                    b.HasOne("NordaFen.Domain.Condominios.Condominio", null)
                        .WithMany("Fracoes")
                        .HasForeignKey("CondominioId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_fracoes_condominios_condominio_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Condominios.Titularidade", b =>
                {
                    // A condomino still referenced by an ownership cannot be deleted.
                    b.HasOne("NordaFen.Domain.Condominos.Condomino", null)
                        .WithMany()
                        .HasForeignKey("CondominoId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired()
                        .HasConstraintName("fk_titularidades_condominos_condomino_id");

                    // Ownership rows are deleted along with their fraction, so they do not block
                    // the fraction cascade from a condominium.
                    b.HasOne("NordaFen.Domain.Condominios.Fracao", null)
                        .WithMany("Titularidades")
                        .HasForeignKey("FracaoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_titularidades_fracoes_fracao_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Condominios.ValorDeQuota", b =>
                {
                    // Quota values are deleted along with their condominium.
                    b.HasOne("NordaFen.Domain.Condominios.Condominio", null)
                        .WithMany("ValoresDeQuota")
                        .HasForeignKey("CondominioId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_valores_de_quota_condominios_condominio_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Condominos.Condomino", b =>
                {
                    // Condominos are deleted along with their condominium. A condomino still
                    // referenced by an ownership or a payment blocks that deletion.
                    b.HasOne("NordaFen.Domain.Condominios.Condominio", null)
                        .WithMany()
                        .HasForeignKey("CondominioId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_condominos_condominios_condominio_id");
                });

            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.Encargo", b =>
                {
                    // Each of the charge's links is Restrict. Payments, emissions, insurances and
                    // fractions that are still referenced by a charge cannot be deleted. The three
                    // links without IsRequired accept NULL, so a charge can exist without them.
                    b.HasOne("NordaFen.Domain.ContasCorrentes.Pagamento", null)
                        .WithMany()
                        .HasForeignKey("AntecipadoPorId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .HasConstraintName("fk_encargos_pagamentos_antecipado_por_id");

                    b.HasOne("NordaFen.Domain.ContasCorrentes.EmissaoDeQuotas", null)
                        .WithMany()
                        .HasForeignKey("EmissaoId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .HasConstraintName("fk_encargos_emissoes_de_quotas_emissao_id");

                    b.HasOne("NordaFen.Domain.Condominios.Fracao", null)
                        .WithMany()
                        .HasForeignKey("FracaoId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired()
                        .HasConstraintName("fk_encargos_fracoes_fracao_id");

                    b.HasOne("NordaFen.Domain.ContasCorrentes.SeguroAnual", null)
                        .WithMany()
                        .HasForeignKey("SeguroId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .HasConstraintName("fk_encargos_seguros_anuais_seguro_id");
                });

            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.Imputacao", b =>
                {
                    // A charge that has allocations cannot be deleted.
                    b.HasOne("NordaFen.Domain.ContasCorrentes.Encargo", null)
                        .WithMany()
                        .HasForeignKey("EncargoId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired()
                        .HasConstraintName("fk_imputacoes_encargos_encargo_id");

                    // Deleting a payment deletes its allocations.
                    b.HasOne("NordaFen.Domain.ContasCorrentes.Pagamento", null)
                        .WithMany("Imputacoes")
                        .HasForeignKey("PagamentoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_imputacoes_pagamentos_pagamento_id");
                });

            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.Pagamento", b =>
                {
                    // A fraction with payments cannot be deleted. PagadorId is optional, and a
                    // referenced condomino likewise cannot be deleted.
                    b.HasOne("NordaFen.Domain.Condominios.Fracao", null)
                        .WithMany()
                        .HasForeignKey("FracaoId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired()
                        .HasConstraintName("fk_pagamentos_fracoes_fracao_id");

                    b.HasOne("NordaFen.Domain.Condominos.Condomino", null)
                        .WithMany()
                        .HasForeignKey("PagadorId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .HasConstraintName("fk_pagamentos_condominos_pagador_id");

                    // The list of overdue debts is stored as a JSON array in the jsonb column
                    // dividas_em_atraso of the same pagamentos row. That is why the key and
                    // constraint names repeat those of the owner. __synthesizedOrdinal is the
                    // element's position in the array and is not a column. Descricao being
                    // required is enforced by EF, not by PostgreSQL.
                    b.OwnsMany("NordaFen.Domain.ContasCorrentes.LinhaImpressa", "DividasEmAtraso", b1 =>
                        {
                            b1.Property<Guid>("PagamentoId");

                            b1.Property<int>("__synthesizedOrdinal")
                                .ValueGeneratedOnAdd();

                            b1.Property<string>("Descricao")
                                .IsRequired();

                            b1.Property<decimal>("Valor");

                            b1.HasKey("PagamentoId", "__synthesizedOrdinal")
                                .HasName("pk_pagamentos");

                            b1.ToTable("pagamentos");

                            b1.ToJson("dividas_em_atraso");

                            b1.HasColumnType("jsonb");

                            b1.WithOwner()
                                .HasForeignKey("PagamentoId")
                                .HasConstraintName("fk_pagamentos_pagamentos_pagamento_id");
                        });

                    // The receipt lines use the same JSON mapping as the overdue debts, stored in
                    // the jsonb column linhas_do_recibo. Each column holds its own array, and an
                    // element's ordinal is its position within that array.
                    b.OwnsMany("NordaFen.Domain.ContasCorrentes.LinhaImpressa", "LinhasDoRecibo", b1 =>
                        {
                            b1.Property<Guid>("PagamentoId");

                            b1.Property<int>("__synthesizedOrdinal")
                                .ValueGeneratedOnAdd();

                            b1.Property<string>("Descricao")
                                .IsRequired();

                            b1.Property<decimal>("Valor");

                            b1.HasKey("PagamentoId", "__synthesizedOrdinal")
                                .HasName("pk_pagamentos");

                            b1.ToTable("pagamentos");

                            b1.ToJson("linhas_do_recibo");

                            b1.HasColumnType("jsonb");

                            b1.WithOwner()
                                .HasForeignKey("PagamentoId")
                                .HasConstraintName("fk_pagamentos_pagamentos_pagamento_id");
                        });

                    b.Navigation("DividasEmAtraso");

                    b.Navigation("LinhasDoRecibo");
                });

            modelBuilder.Entity("NordaFen.Domain.Despesas.Despesa", b =>
                {
                    // A supplier with expenses cannot be deleted.
                    b.HasOne("NordaFen.Domain.Despesas.Fornecedor", null)
                        .WithMany()
                        .HasForeignKey("FornecedorId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired()
                        .HasConstraintName("fk_despesas_fornecedores_fornecedor_id");

                    // SetNull means deleting a budget line leaves its expenses in place with
                    // rubrica_id NULL. Because budget lines cascade from their budget, deleting a
                    // budget also clears rubrica_id on every expense that pointed to one of its
                    // lines.
                    b.HasOne("NordaFen.Domain.Orcamentos.RubricaDoOrcamento", null)
                        .WithMany()
                        .HasForeignKey("RubricaId")
                        .OnDelete(DeleteBehavior.SetNull)
                        .HasConstraintName("fk_despesas_rubrica_do_orcamento_rubrica_id");
                });

            modelBuilder.Entity("NordaFen.Domain.Orcamentos.RubricaDoOrcamento", b =>
                {
                    // Budget lines are deleted along with their budget.
                    b.HasOne("NordaFen.Domain.Orcamentos.Orcamento", null)
                        .WithMany("Rubricas")
                        .HasForeignKey("OrcamentoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_rubricas_do_orcamento_orcamentos_orcamento_id");
                });

            modelBuilder.Entity("NordaFen.Infrastructure.Autenticacao.AcessoACondominio", b =>
                {
                    // Access rows are deleted along with either their condominium or their user.
                    // Both ends have navigations here: Condominio and Utilizador on the access,
                    // and Acessos on the user.
                    b.HasOne("NordaFen.Domain.Condominios.Condominio", "Condominio")
                        .WithMany()
                        .HasForeignKey("CondominioId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_acessos_a_condominios_condominios_condominio_id");

                    b.HasOne("NordaFen.Infrastructure.Autenticacao.Utilizador", "Utilizador")
                        .WithMany("Acessos")
                        .HasForeignKey("UtilizadorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_acessos_a_condominios_utilizadores_utilizador_id");

                    b.Navigation("Condominio");

                    b.Navigation("Utilizador");
                });

            modelBuilder.Entity("NordaFen.Infrastructure.Autenticacao.TokenDeRenovacao", b =>
                {
                    // Refresh tokens are deleted along with their user, and the token exposes a
                    // Utilizador navigation.
                    b.HasOne("NordaFen.Infrastructure.Autenticacao.Utilizador", "Utilizador")
                        .WithMany()
                        .HasForeignKey("UtilizadorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_tokens_de_renovacao_utilizadores_utilizador_id");

                    b.Navigation("Utilizador");
                });

            modelBuilder.Entity("NordaFen.Infrastructure.Recibos.DadosDosRecibos", b =>
                {
                    // For a one-to-one relationship, naming the dependent type in HasForeignKey
                    // tells EF that this side holds the key. Here that key is also the primary
                    // key, and deleting the condominium cascades to this row.
                    b.HasOne("NordaFen.Domain.Condominios.Condominio", null)
                        .WithOne()
                        .HasForeignKey("NordaFen.Infrastructure.Recibos.DadosDosRecibos", "CondominioId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("fk_dados_dos_recibos_condominios_condominio_id");
                });

            modelBuilder.Entity("NordaFen.Infrastructure.Recibos.PdfDoRecibo", b =>
                {
                    // Restrict means a payment that already has a stored receipt PDF cannot be
                    // deleted; the DELETE fails while the PDF row exists.
                    b.HasOne("NordaFen.Domain.ContasCorrentes.Pagamento", null)
                        .WithOne()
                        .HasForeignKey("NordaFen.Infrastructure.Recibos.PdfDoRecibo", "PagamentoId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired()
                        .HasConstraintName("fk_pdfs_dos_recibos_pagamentos_pagamento_id");
                });

            // This block registers the collection navigations named in WithMany above. The names
            // must match properties on the corresponding classes, or the model will not build.
            modelBuilder.Entity("NordaFen.Domain.Assembleias.Assembleia", b =>
                {
                    b.Navigation("Deliberacoes");

                    b.Navigation("Pontos");

                    b.Navigation("Presencas");
                });

            modelBuilder.Entity("NordaFen.Domain.Assembleias.Deliberacao", b =>
                {
                    b.Navigation("Votos");
                });

            // Condominio exposes Contas, Fracoes and ValoresDeQuota as collections. The other
            // entities that cascade from a condominium have no collection here.
            modelBuilder.Entity("NordaFen.Domain.Condominios.Condominio", b =>
                {
                    b.Navigation("Contas");

                    b.Navigation("Fracoes");

                    b.Navigation("ValoresDeQuota");
                });

            modelBuilder.Entity("NordaFen.Domain.Condominios.Fracao", b =>
                {
                    b.Navigation("Titularidades");
                });

            // Imputacoes is the payment-side collection for the allocations that cascade from it.
            modelBuilder.Entity("NordaFen.Domain.ContasCorrentes.Pagamento", b =>
                {
                    b.Navigation("Imputacoes");
                });

            modelBuilder.Entity("NordaFen.Domain.Orcamentos.Orcamento", b =>
                {
                    b.Navigation("Rubricas");
                });

            // Acessos is the user-side collection matching the access relationship declared above.
            modelBuilder.Entity("NordaFen.Infrastructure.Autenticacao.Utilizador", b =>
                {
                    b.Navigation("Acessos");
                });
#pragma warning restore 612, 618
        }
    }
}
