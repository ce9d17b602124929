#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Infrastructure.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(NordaFenDbContext))]
    [Migration("20261214023553_Inicial")]
    public partial class Inicial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Tables are created in dependency order: every principal table exists before any
            // foreign key points to it. Guids, dates and decimals are stored as TEXT; booleans and
            // enums as INTEGER.
            migrationBuilder.CreateTable(
                name: "assembleias",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    data = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    hora = table.Column<TimeOnly>(type: "TEXT", nullable: false),
                    local = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    data_da_convocatoria = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    estado = table.Column<int>(type: "INTEGER", nullable: false),
                    convocacao_utilizada = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // condominio_id here carries no foreign key, so deleting a condominium does
                    // not cascade into meetings.
                    table.PrimaryKey("pk_assembleias", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "condominios",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    nome = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    morada = table.Column<string>(type: "TEXT", maxLength: 400, nullable: false),
                    nif = table.Column<string>(type: "TEXT", maxLength: 9, nullable: true),
                    data_de_constituicao = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    data_de_arranque = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    iban = table.Column<string>(type: "TEXT", maxLength: 34, nullable: true),
                    fundo_de_reserva_na_do_no_arranque = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    percentagem_fundo_reserva = table.Column<decimal>(type: "TEXT", precision: 5, scale: 4, nullable: false),
                    regime = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_condominios", x => x.id);
                });

            // One issue per condominium per month, enforced by the unique (condominio_id, ano,
            // mes) index.
            migrationBuilder.CreateTable(
                name: "emissoes_de_quotas",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ano = table.Column<int>(type: "INTEGER", nullable: false),
                    mes = table.Column<int>(type: "INTEGER", nullable: false),
                    data_de_emissao = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    data_de_vencimento = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    orcamento_mensal = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    total_fundo_de_reserva = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    numero_de_encargos = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_emissoes_de_quotas", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "fornecedores",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    nome = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    nif = table.Column<string>(type: "TEXT", maxLength: 9, nullable: true),
                    email = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    telefone = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    activo = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_fornecedores", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "orcamentos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ano = table.Column<int>(type: "INTEGER", nullable: false),
                    estado = table.Column<int>(type: "INTEGER", nullable: false),
                    data_de_aprovacao = table.Column<DateOnly>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_orcamentos", x => x.id);
                });

            // anulado stays on the row; the unique index further down ignores annulled rows.
            migrationBuilder.CreateTable(
                name: "seguros_anuais",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ano = table.Column<int>(type: "INTEGER", nullable: false),
                    valor_total = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    data_de_emissao = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    data_de_vencimento = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    numero_de_encargos = table.Column<int>(type: "INTEGER", nullable: false),
                    anulado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_seguros_anuais", x => x.id);
                });

            // Identity columns use snake_case names. lockout_end and convite_expira are stored as
            // INTEGER, not as text.
            migrationBuilder.CreateTable(
                name: "utilizadores",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    nome = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    resumo_do_convite = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    convite_expira = table.Column<long>(type: "INTEGER", nullable: true),
                    user_name = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    normalized_user_name = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    normalized_email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    email_confirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    password_hash = table.Column<string>(type: "TEXT", nullable: true),
                    security_stamp = table.Column<string>(type: "TEXT", nullable: true),
                    concurrency_stamp = table.Column<string>(type: "TEXT", nullable: true),
                    phone_number = table.Column<string>(type: "TEXT", nullable: true),
                    phone_number_confirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    two_factor_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    lockout_end = table.Column<long>(type: "INTEGER", nullable: true),
                    lockout_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    access_failed_count = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_utilizadores", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "pontos_da_ordem_de_trabalhos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    assembleia_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    numero = table.Column<int>(type: "INTEGER", nullable: false),
                    assunto = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false),
                    maioria_exigida = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_pontos_da_ordem_de_trabalhos", x => x.id);
                    // Points are deleted together with their meeting.
                    table.ForeignKey(
                        name: "fk_pontos_da_ordem_de_trabalhos_assembleias_assembleia_id",
                        column: x => x.assembleia_id,
                        principalTable: "assembleias",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "condominos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    nome = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    contacto = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true),
                    email = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    nif = table.Column<string>(type: "TEXT", maxLength: 9, nullable: true),
                    iban = table.Column<string>(type: "TEXT", maxLength: 34, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_condominos", x => x.id);
                    // Cascade: deleting a condominium removes its condóminos, accounts, receipt
                    // settings, fractions, document types, transfers and quota values. It only
                    // succeeds if no restrict key below still points at those rows.
                    table.ForeignKey(
                        name: "fk_condominos_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "contas",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    saldo_inicial = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_contas", x => x.id);
                    table.ForeignKey(
                        name: "fk_contas_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One settings row per condominium: the key is condominio_id itself.
            migrationBuilder.CreateTable(
                name: "dados_dos_recibos",
                columns: table => new
                {
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    email = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    nome_do_administrador = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    mensagem_de_pagamento = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    mensagem_ao_condomino = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    assinatura = table.Column<byte[]>(type: "BLOB", nullable: true),
                    tipo_da_assinatura = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    enviar_por_email_ao_emitir = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_dados_dos_recibos", x => x.condominio_id);
                    table.ForeignKey(
                        name: "fk_dados_dos_recibos_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "fracoes",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    designacao = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    andar = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true),
                    permilagem = table.Column<decimal>(type: "TEXT", precision: 8, scale: 4, nullable: false),
                    tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    capital_seguro = table.Column<decimal>(type: "TEXT", precision: 14, scale: 2, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_fracoes", x => x.id);
                    table.ForeignKey(
                        name: "fk_fracoes_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "tipos_de_documento",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    nome = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_tipos_de_documento", x => x.id);
                    table.ForeignKey(
                        name: "fk_tipos_de_documento_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "transferencias_entre_contas",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    data = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    de = table.Column<int>(type: "INTEGER", nullable: false),
                    para = table.Column<int>(type: "INTEGER", nullable: false),
                    valor = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    descricao = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    anulada = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_transferencias_entre_contas", x => x.id);
                    table.ForeignKey(
                        name: "fk_transferencias_entre_contas_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "valores_de_quota",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    desde = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    quota = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    fundo_de_reserva = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_valores_de_quota", x => x.id);
                    table.ForeignKey(
                        name: "fk_valores_de_quota_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "rubricas_do_orcamento",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    orcamento_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    descricao = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    valor_anual = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_rubricas_do_orcamento", x => x.id);
                    table.ForeignKey(
                        name: "fk_rubricas_do_orcamento_orcamentos_orcamento_id",
                        column: x => x.orcamento_id,
                        principalTable: "orcamentos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The refresh token is stored only as a resumo of at most 64 characters, which is
            // unique. substituido_por points to another row with no foreign key.
            migrationBuilder.CreateTable(
                name: "tokens_de_renovacao",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    utilizador_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    resumo = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    papel = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    criado = table.Column<long>(type: "INTEGER", nullable: false),
                    expira = table.Column<long>(type: "INTEGER", nullable: false),
                    revogado = table.Column<long>(type: "INTEGER", nullable: true),
                    substituido_por = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_tokens_de_renovacao", x => x.id);
                    // Deleting a user removes their refresh sessions.
                    table.ForeignKey(
                        name: "fk_tokens_de_renovacao_utilizadores_utilizador_id",
                        column: x => x.utilizador_id,
                        principalTable: "utilizadores",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "utilizadores_claims",
                columns: table => new
                {
                    id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    user_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    claim_type = table.Column<string>(type: "TEXT", nullable: true),
                    claim_value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_utilizadores_claims", x => x.id);
                    table.ForeignKey(
                        name: "fk_utilizadores_claims_asp_net_users_user_id",
                        column: x => x.user_id,
                        principalTable: "utilizadores",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "utilizadores_logins",
                columns: table => new
                {
                    login_provider = table.Column<string>(type: "TEXT", nullable: false),
                    provider_key = table.Column<string>(type: "TEXT", nullable: false),
                    provider_display_name = table.Column<string>(type: "TEXT", nullable: true),
                    user_id = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // A composite key: one external login per provider and provider key.
                    table.PrimaryKey("pk_utilizadores_logins", x => new { x.login_provider, x.provider_key });
                    table.ForeignKey(
                        name: "fk_utilizadores_logins_utilizadores_user_id",
                        column: x => x.user_id,
                        principalTable: "utilizadores",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "utilizadores_tokens",
                columns: table => new
                {
                    user_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    login_provider = table.Column<string>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // A composite key: one token per user, provider and name.
                    table.PrimaryKey("pk_utilizadores_tokens", x => new { x.user_id, x.login_provider, x.name });
                    table.ForeignKey(
                        name: "fk_utilizadores_tokens_utilizadores_user_id",
                        column: x => x.user_id,
                        principalTable: "utilizadores",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "deliberacoes",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    assembleia_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ponto_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    numero_do_ponto = table.Column<int>(type: "INTEGER", nullable: false),
                    maioria_exigida = table.Column<int>(type: "INTEGER", nullable: false),
                    texto = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_deliberacoes", x => x.id);
                    // A deliberation is removed with its meeting, which also cascades its points.
                    table.ForeignKey(
                        name: "fk_deliberacoes_assembleias_assembleia_id",
                        column: x => x.assembleia_id,
                        principalTable: "assembleias",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict: a point that has a deliberation can't be deleted on its own, only
                    // through the meeting's cascade.
                    table.ForeignKey(
                        name: "fk_deliberacoes_ponto_da_ordem_de_trabalhos_ponto_id",
                        column: x => x.ponto_id,
                        principalTable: "pontos_da_ordem_de_trabalhos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "acessos_a_condominios",
                columns: table => new
                {
                    utilizador_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    papel = table.Column<int>(type: "INTEGER", nullable: false),
                    condomino_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    convidado_em = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The composite key gives one access row, and so one role, per user per
                    // condominium.
                    table.PrimaryKey("pk_acessos_a_condominios", x => new { x.utilizador_id, x.condominio_id });
                    table.ForeignKey(
                        name: "fk_acessos_a_condominios_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: removing a condómino keeps the user's access but unlinks it from
                    // the condómino.
                    table.ForeignKey(
                        name: "fk_acessos_a_condominios_condominos_condomino_id",
                        column: x => x.condomino_id,
                        principalTable: "condominos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "fk_acessos_a_condominios_utilizadores_utilizador_id",
                        column: x => x.utilizador_id,
                        principalTable: "utilizadores",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "pagamentos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    conta = table.Column<int>(type: "INTEGER", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    fracao_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    valor = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    data = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    modo = table.Column<int>(type: "INTEGER", nullable: false),
                    referencia = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ano_do_recibo = table.Column<int>(type: "INTEGER", nullable: true),
                    numero_do_recibo = table.Column<int>(type: "INTEGER", nullable: true),
                    pagador_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    nome_do_pagador = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    nif_do_pagador = table.Column<string>(type: "TEXT", maxLength: 9, nullable: true),
                    anulado = table.Column<bool>(type: "INTEGER", nullable: false),
                    motivo_da_anulacao = table.Column<string>(type: "TEXT", maxLength: 300, nullable: true),
                    referente = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    data_original = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    data_corrigida_em = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    de_abertura = table.Column<bool>(type: "INTEGER", nullable: false),
                    dividas_em_atraso = table.Column<string>(type: "TEXT", nullable: true),
                    linhas_do_recibo = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_pagamentos", x => x.id);
                    // Restrict: a condómino named as payer can't be deleted while the payment
                    // exists.
                    table.ForeignKey(
                        name: "fk_pagamentos_condominos_pagador_id",
                        column: x => x.pagador_id,
                        principalTable: "condominos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a fraction with payments can't be deleted.
                    table.ForeignKey(
                        name: "fk_pagamentos_fracoes_fracao_id",
                        column: x => x.fracao_id,
                        principalTable: "fracoes",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "presencas",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    assembleia_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    fracao_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    designacao = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    permilagem = table.Column<decimal>(type: "TEXT", precision: 8, scale: 4, nullable: false),
                    por_procuracao = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_presencas", x => x.id);
                    table.ForeignKey(
                        name: "fk_presencas_assembleias_assembleia_id",
                        column: x => x.assembleia_id,
                        principalTable: "assembleias",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "fk_presencas_fracoes_fracao_id",
                        column: x => x.fracao_id,
                        principalTable: "fracoes",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "titularidades",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    fracao_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condomino_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    desde = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    ate = table.Column<DateOnly>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_titularidades", x => x.id);
                    // Restrict: a condómino who has ever held a fraction can't be deleted.
                    // Holdings do go with their fraction (cascade).
                    table.ForeignKey(
                        name: "fk_titularidades_condominos_condomino_id",
                        column: x => x.condomino_id,
                        principalTable: "condominos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "fk_titularidades_fracoes_fracao_id",
                        column: x => x.fracao_id,
                        principalTable: "fracoes",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Metadata only; the bytes sit in conteudos_dos_documentos, so listing documents does
            // not load file contents.
            migrationBuilder.CreateTable(
                name: "documentos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    tipo_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    titulo = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    data = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    visivel_aos_condominos = table.Column<bool>(type: "INTEGER", nullable: false),
                    nome_do_ficheiro = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    tipo_de_conteudo = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    tamanho = table.Column<long>(type: "INTEGER", nullable: false),
                    carregado_em = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_documentos", x => x.id);
                    table.ForeignKey(
                        name: "fk_documentos_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict: a document type in use can't be removed.
                    table.ForeignKey(
                        name: "fk_documentos_tipos_de_documento_tipo_id",
                        column: x => x.tipo_id,
                        principalTable: "tipos_de_documento",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "despesas",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    rubrica_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    data = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    fornecedor_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    descricao = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false),
                    documento = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true),
                    valor = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    paga = table.Column<bool>(type: "INTEGER", nullable: false),
                    data_de_pagamento = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    conta_de_pagamento = table.Column<int>(type: "INTEGER", nullable: true),
                    anulada = table.Column<bool>(type: "INTEGER", nullable: false),
                    obra = table.Column<bool>(type: "INTEGER", nullable: false),
                    numero_da_acta = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true),
                    data_da_acta = table.Column<DateOnly>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_despesas", x => x.id);
                    // Restrict: a supplier with expenses can't be deleted, only deactivated.
                    table.ForeignKey(
                        name: "fk_despesas_fornecedores_fornecedor_id",
                        column: x => x.fornecedor_id,
                        principalTable: "fornecedores",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                    // SetNull: removing a budget line keeps the expense, but leaves it without a
                    // line.
                    table.ForeignKey(
                        name: "fk_despesas_rubrica_do_orcamento_rubrica_id",
                        column: x => x.rubrica_id,
                        principalTable: "rubricas_do_orcamento",
                        principalColumn: "id",
                        onDelete: ReferentialAction.SetNull);
                });

            migrationBuilder.CreateTable(
                name: "votos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    deliberacao_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    fracao_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    designacao = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    permilagem = table.Column<decimal>(type: "TEXT", precision: 8, scale: 4, nullable: false),
                    sentido = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_votos", x => x.id);
                    // Votes are removed with their deliberation, and so, through it, with the
                    // meeting.
                    table.ForeignKey(
                        name: "fk_votos_deliberacoes_deliberacao_id",
                        column: x => x.deliberacao_id,
                        principalTable: "deliberacoes",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "encargos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    fracao_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    emissao_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    seguro_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    antecipado_por_id = table.Column<Guid>(type: "TEXT", nullable: true),
                    tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    descricao = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    ano = table.Column<int>(type: "INTEGER", nullable: true),
                    mes = table.Column<int>(type: "INTEGER", nullable: true),
                    de_abertura = table.Column<bool>(type: "INTEGER", nullable: false),
                    data_de_emissao = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    data_de_vencimento = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    valor = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    valor_liquidado = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    anulado = table.Column<bool>(type: "INTEGER", nullable: false),
                    valor_perdoado = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false),
                    perdoado_em = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    motivo_do_perdao = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_encargos", x => x.id);
                    // All four references from a charge are restrict: an issue, fraction, payment
                    // or insurance with charges can't be deleted.
                    table.ForeignKey(
                        name: "fk_encargos_emissoes_de_quotas_emissao_id",
                        column: x => x.emissao_id,
                        principalTable: "emissoes_de_quotas",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "fk_encargos_fracoes_fracao_id",
                        column: x => x.fracao_id,
                        principalTable: "fracoes",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "fk_encargos_pagamentos_antecipado_por_id",
                        column: x => x.antecipado_por_id,
                        principalTable: "pagamentos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "fk_encargos_seguros_anuais_seguro_id",
                        column: x => x.seguro_id,
                        principalTable: "seguros_anuais",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // em is stored as INTEGER. The (pagamento_id, em) index serves a payment's send
            // history in time order.
            migrationBuilder.CreateTable(
                name: "envios_de_recibos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    pagamento_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    em = table.Column<long>(type: "INTEGER", nullable: false),
                    destinatario = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    para = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    ensaio = table.Column<bool>(type: "INTEGER", nullable: false),
                    estado = table.Column<int>(type: "INTEGER", nullable: false),
                    erro = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_envios_de_recibos", x => x.id);
                    table.ForeignKey(
                        name: "fk_envios_de_recibos_pagamentos_pagamento_id",
                        column: x => x.pagamento_id,
                        principalTable: "pagamentos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // At most one row per payment, since the key is pagamento_id. The original PDF is
            // required; the annulled and corrected versions are added alongside it.
            migrationBuilder.CreateTable(
                name: "pdfs_dos_recibos",
                columns: table => new
                {
                    pagamento_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    original = table.Column<byte[]>(type: "BLOB", nullable: false),
                    emitido_em = table.Column<long>(type: "INTEGER", nullable: false),
                    anulado = table.Column<byte[]>(type: "BLOB", nullable: true),
                    anulado_em = table.Column<long>(type: "INTEGER", nullable: true),
                    corrigido = table.Column<byte[]>(type: "BLOB", nullable: true),
                    corrigido_em = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Restrict: a payment that has a stored PDF can't be deleted.
                    table.PrimaryKey("pk_pdfs_dos_recibos", x => x.pagamento_id);
                    table.ForeignKey(
                        name: "fk_pdfs_dos_recibos_pagamentos_pagamento_id",
                        column: x => x.pagamento_id,
                        principalTable: "pagamentos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "conteudos_dos_documentos",
                columns: table => new
                {
                    documento_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    condominio_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    bytes = table.Column<byte[]>(type: "BLOB", nullable: false)
                },
                constraints: table =>
                {
                    // The file bytes share the document's key and are deleted with it.
                    table.PrimaryKey("pk_conteudos_dos_documentos", x => x.documento_id);
                    table.ForeignKey(
                        name: "fk_conteudos_dos_documentos_documentos_documento_id",
                        column: x => x.documento_id,
                        principalTable: "documentos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The allocations table takes its key and foreign keys from ImputacoesConstraints
            // (Inicial.Imputacoes.cs), whose column names are those of ImputacaoColunas.
            migrationBuilder.CreateTable(
                name: "imputacoes",
                columns: table => new ImputacaoColunas
                {
                    pagamento_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    encargo_id = table.Column<Guid>(type: "TEXT", nullable: false),
                    valor = table.Column<decimal>(type: "TEXT", precision: 12, scale: 2, nullable: false)
                },
                constraints: new ImputacoesConstraints().Configure);

            migrationBuilder.CreateIndex(
                name: "ix_acessos_a_condominios_condominio_id",
                table: "acessos_a_condominios",
                column: "condominio_id");

            migrationBuilder.CreateIndex(
                name: "ix_acessos_a_condominios_condomino_id",
                table: "acessos_a_condominios",
                column: "condomino_id");

            // The composite index serves per-condominium queries ordered by date.
            migrationBuilder.CreateIndex(
                name: "ix_assembleias_condominio_id_data",
                table: "assembleias",
                columns: new[] { "condominio_id", "data" });

            // The filter lets many condominiums have no NIF, while any NIF given is unique across
            // the installation.
            migrationBuilder.CreateIndex(
                name: "ix_condominios_nif",
                table: "condominios",
                column: "nif",
                unique: true,
                filter: "nif IS NOT NULL");

            // A NIF is unique per condominium, not across condominiums; null NIFs never collide.
            migrationBuilder.CreateIndex(
                name: "ix_condominos_condominio_id_nif",
                table: "condominos",
                columns: new[] { "condominio_id", "nif" },
                unique: true,
                filter: "nif IS NOT NULL");

            // At most one account of each type per condominium.
            migrationBuilder.CreateIndex(
                name: "ix_contas_condominio_id_tipo",
                table: "contas",
                columns: new[] { "condominio_id", "tipo" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_deliberacoes_assembleia_id",
                table: "deliberacoes",
                column: "assembleia_id");

            // The unique ponto_id index allows one deliberation per point of the agenda.
            migrationBuilder.CreateIndex(
                name: "ix_deliberacoes_ponto_id",
                table: "deliberacoes",
                column: "ponto_id",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_despesas_condominio_id_data",
                table: "despesas",
                columns: new[] { "condominio_id", "data" });

            migrationBuilder.CreateIndex(
                name: "ix_despesas_fornecedor_id",
                table: "despesas",
                column: "fornecedor_id");

            migrationBuilder.CreateIndex(
                name: "ix_despesas_rubrica_id",
                table: "despesas",
                column: "rubrica_id");

            migrationBuilder.CreateIndex(
                name: "ix_documentos_condominio_id_data",
                table: "documentos",
                columns: new[] { "condominio_id", "data" });

            migrationBuilder.CreateIndex(
                name: "ix_documentos_tipo_id",
                table: "documentos",
                column: "tipo_id");

            migrationBuilder.CreateIndex(
                name: "ix_emissoes_de_quotas_condominio_id_ano_mes",
                table: "emissoes_de_quotas",
                columns: new[] { "condominio_id", "ano", "mes" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_encargos_antecipado_por_id",
                table: "encargos",
                column: "antecipado_por_id");

            migrationBuilder.CreateIndex(
                name: "ix_encargos_condominio_id_fracao_id_data_de_vencimento",
                table: "encargos",
                columns: new[] { "condominio_id", "fracao_id", "data_de_vencimento" });

            migrationBuilder.CreateIndex(
                name: "ix_encargos_emissao_id",
                table: "encargos",
                column: "emissao_id");

            // Single-column fracao_id indexes back the restrict checks when a fraction is deleted;
            // the composite indexes start with condominio_id and can't serve them.
            migrationBuilder.CreateIndex(
                name: "ix_encargos_fracao_id",
                table: "encargos",
                column: "fracao_id");

            migrationBuilder.CreateIndex(
                name: "ix_encargos_seguro_id",
                table: "encargos",
                column: "seguro_id");

            migrationBuilder.CreateIndex(
                name: "ix_envios_de_recibos_pagamento_id_em",
                table: "envios_de_recibos",
                columns: new[] { "pagamento_id", "em" });

            // Supplier names are unique per condominium, so a deactivated supplier still holds its
            // name.
            migrationBuilder.CreateIndex(
                name: "ix_fornecedores_condominio_id_nome",
                table: "fornecedores",
                columns: new[] { "condominio_id", "nome" },
                unique: true);

            // A fraction's designação is unique per condominium.
            migrationBuilder.CreateIndex(
                name: "ix_fracoes_condominio_id_designacao",
                table: "fracoes",
                columns: new[] { "condominio_id", "designacao" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_imputacoes_encargo_id",
                table: "imputacoes",
                column: "encargo_id");

            migrationBuilder.CreateIndex(
                name: "ix_orcamentos_condominio_id_ano",
                table: "orcamentos",
                columns: new[] { "condominio_id", "ano" },
                unique: true);

            // Receipt numbers are unique per condominium and year. SQLite treats nulls as distinct
            // here, so payments without a receipt never collide.
            migrationBuilder.CreateIndex(
                name: "ix_pagamentos_condominio_id_ano_do_recibo_numero_do_recibo",
                table: "pagamentos",
                columns: new[] { "condominio_id", "ano_do_recibo", "numero_do_recibo" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_pagamentos_condominio_id_fracao_id_data",
                table: "pagamentos",
                columns: new[] { "condominio_id", "fracao_id", "data" });

            migrationBuilder.CreateIndex(
                name: "ix_pagamentos_fracao_id",
                table: "pagamentos",
                column: "fracao_id");

            migrationBuilder.CreateIndex(
                name: "ix_pagamentos_pagador_id",
                table: "pagamentos",
                column: "pagador_id");

            // Point numbers are unique within a meeting.
            migrationBuilder.CreateIndex(
                name: "ix_pontos_da_ordem_de_trabalhos_assembleia_id_numero",
                table: "pontos_da_ordem_de_trabalhos",
                columns: new[] { "assembleia_id", "numero" },
                unique: true);

            // A fraction is recorded at most once per meeting.
            migrationBuilder.CreateIndex(
                name: "ix_presencas_assembleia_id_fracao_id",
                table: "presencas",
                columns: new[] { "assembleia_id", "fracao_id" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_presencas_fracao_id",
                table: "presencas",
                column: "fracao_id");

            // A budget line's description is unique within its budget.
            migrationBuilder.CreateIndex(
                name: "ix_rubricas_do_orcamento_orcamento_id_descricao",
                table: "rubricas_do_orcamento",
                columns: new[] { "orcamento_id", "descricao" },
                unique: true);

            // The filter uses the boolean column directly. Only one live insurance per year is
            // allowed, but annulled ones may repeat.
            migrationBuilder.CreateIndex(
                name: "ix_seguros_anuais_condominio_id_ano",
                table: "seguros_anuais",
                columns: new[] { "condominio_id", "ano" },
                unique: true,
                filter: "NOT anulado");

            migrationBuilder.CreateIndex(
                name: "ix_tipos_de_documento_condominio_id_nome",
                table: "tipos_de_documento",
                columns: new[] { "condominio_id", "nome" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_titularidades_condomino_id",
                table: "titularidades",
                column: "condomino_id");

            // The filter on ate IS NULL allows at most one open holding per fraction, which means
            // one current holder.
            migrationBuilder.CreateIndex(
                name: "ix_titularidades_em_curso",
                table: "titularidades",
                column: "fracao_id",
                unique: true,
                filter: "ate IS NULL");

            // No two holdings of the same fraction may start on the same day.
            migrationBuilder.CreateIndex(
                name: "ix_titularidades_fracao_id_desde",
                table: "titularidades",
                columns: new[] { "fracao_id", "desde" },
                unique: true);

            // The index on expira serves queries for expired sessions.
            migrationBuilder.CreateIndex(
                name: "ix_tokens_de_renovacao_expira",
                table: "tokens_de_renovacao",
                column: "expira");

            migrationBuilder.CreateIndex(
                name: "ix_tokens_de_renovacao_resumo",
                table: "tokens_de_renovacao",
                column: "resumo",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_tokens_de_renovacao_utilizador_id",
                table: "tokens_de_renovacao",
                column: "utilizador_id");

            migrationBuilder.CreateIndex(
                name: "ix_transferencias_entre_contas_condominio_id_data",
                table: "transferencias_entre_contas",
                columns: new[] { "condominio_id", "data" });

            // The normalized email is indexed but not unique; uniqueness of usernames is carried
            // by the next index.
            migrationBuilder.CreateIndex(
                name: "ix_utilizadores_email_normalizado",
                table: "utilizadores",
                column: "normalized_email");

            // A unique normalized username. SQLite allows several null values.
            migrationBuilder.CreateIndex(
                name: "ix_utilizadores_nome_normalizado",
                table: "utilizadores",
                column: "normalized_user_name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "ix_utilizadores_resumo_do_convite",
                table: "utilizadores",
                column: "resumo_do_convite");

            migrationBuilder.CreateIndex(
                name: "ix_utilizadores_claims_user_id",
                table: "utilizadores_claims",
                column: "user_id");

            migrationBuilder.CreateIndex(
                name: "ix_utilizadores_logins_user_id",
                table: "utilizadores_logins",
                column: "user_id");

            // One quota value per start date per condominium: the history of values is keyed by
            // desde.
            migrationBuilder.CreateIndex(
                name: "ix_valores_de_quota_condominio_id_desde",
                table: "valores_de_quota",
                columns: new[] { "condominio_id", "desde" },
                unique: true);

            // One vote per fraction per deliberation.
            migrationBuilder.CreateIndex(
                name: "ix_votos_deliberacao_id_fracao_id",
                table: "votos",
                columns: new[] { "deliberacao_id", "fracao_id" },
                unique: true);
        }
    }
}
