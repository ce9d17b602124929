/*
 * Moves the PostgreSQL schema forward for receipt sends, transfers between accounts, debt
 * forgiveness, works on expenses, portal invitations, insured capital and receipt messages. Up
 * first removes fracoes.aderente_ao_seguro and dados_dos_recibos.conta_bancaria, then adds
 * columns, creates two tables, indexes them and adds one foreign key. Down undoes these steps in
 * roughly reverse order. Up needs the tables pagamentos, condominios, condominos, utilizadores,
 * fracoes, encargos, despesas, dados_dos_recibos and acessos_a_condominios to exist, because it
 * alters them or points keys at them. Existing rows get the declared default in each new non-null
 * column and NULL in each new nullable one.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace NordaFen.Infrastructure.Data.Migrations
{
    /// <summary>
    /// Do modelo de ArquivoDeDocumentos ao actual: os envios de recibos, as transferências entre contas,
    /// o perdão de dívidas, as obras nas despesas, os convites ao portal, o capital seguro das fracções e
    /// as mensagens dos recibos. Saem fracoes.aderente_ao_seguro, que deixou de se gravar, e
    /// dados_dos_recibos.conta_bancaria, que o modelo já não tem.
    /// </summary>
    public partial class ActualizacaoDoModelo : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column destroys its data. Down re-creates both columns but cannot restore
            // the old values.
            migrationBuilder.DropColumn(
                name: "aderente_ao_seguro",
                table: "fracoes");

            migrationBuilder.DropColumn(
                name: "conta_bancaria",
                table: "dados_dos_recibos");

            // Both invitation columns are nullable, so every existing user starts with NULL in
            // convite_expira and in resumo_do_convite. The expiry is a timestamp with time zone,
            // so it is compared as an absolute instant.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "convite_expira",
                table: "utilizadores",
                type: "timestamp with time zone",
                nullable: true);

            // At most 64 characters. The index created further down is not unique, so two users
            // may hold the same value.
            migrationBuilder.AddColumn<string>(
                name: "resumo_do_convite",
                table: "utilizadores",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);

            // numeric(14,2) holds up to 12 integer digits and 2 decimals, so the largest value is
            // 999999999999.99, two digits wider than the numeric(12,2) money columns. Existing
            // fractions get NULL, which is a different value from zero.
            migrationBuilder.AddColumn<decimal>(
                name: "capital_seguro",
                table: "fracoes",
                type: "numeric(14,2)",
                precision: 14,
                scale: 2,
                nullable: true);

            // motivo_do_perdao and perdoado_em are nullable, so charges that were never forgiven
            // can leave both empty. valor_perdoado is not null, so it needs the default below.
            migrationBuilder.AddColumn<string>(
                name: "motivo_do_perdao",
                table: "encargos",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            migrationBuilder.AddColumn<DateOnly>(
                name: "perdoado_em",
                table: "encargos",
                type: "date",
                nullable: true);

            // With defaultValue 0m, every charge that exists when Up runs reads 0.00 as its
            // forgiven amount rather than NULL.
            migrationBuilder.AddColumn<decimal>(
                name: "valor_perdoado",
                table: "encargos",
                type: "numeric(12,2)",
                precision: 12,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            // The account is stored as a plain integer and is nullable. This schema puts no check
            // on which integers are allowed.
            migrationBuilder.AddColumn<int>(
                name: "conta_de_pagamento",
                table: "despesas",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<DateOnly>(
                name: "data_da_acta",
                table: "despesas",
                type: "date",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "numero_da_acta",
                table: "despesas",
                type: "character varying(30)",
                maxLength: 30,
                nullable: true);

            // Not null with default false, so every expense already present counts as not being
            // works until it is changed.
            migrationBuilder.AddColumn<bool>(
                name: "obra",
                table: "despesas",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Existing receipt settings get false here, and NULL in both message columns below,
            // which are limited to 1000 characters.
            migrationBuilder.AddColumn<bool>(
                name: "enviar_por_email_ao_emitir",
                table: "dados_dos_recibos",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "mensagem_ao_condomino",
                table: "dados_dos_recibos",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "mensagem_de_pagamento",
                table: "dados_dos_recibos",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);

            // Not null with default 0m, so each existing condominium gets 0.00 in this column.
            migrationBuilder.AddColumn<decimal>(
                name: "fundo_de_reserva_na_do_no_arranque",
                table: "condominios",
                type: "numeric(12,2)",
                precision: 12,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            // Nullable, so existing access rows have no condomino. The key to condominos is added
            // only at the end of Up, after this column and its index exist.
            migrationBuilder.AddColumn<Guid>(
                name: "condomino_id",
                table: "acessos_a_condominios",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "convidado_em",
                table: "acessos_a_condominios",
                type: "timestamp with time zone",
                nullable: true);

            // Each row belongs to one payment through pagamento_id. condominio_id is required but
            // has no foreign key here. The xid column xmin with rowVersion is the PostgreSQL row
            // version that EF Core uses as a concurrency token.
            migrationBuilder.CreateTable(
                name: "envios_de_recibos",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false),
                    condominio_id = table.Column<Guid>(type: "uuid", nullable: false),
                    pagamento_id = table.Column<Guid>(type: "uuid", nullable: false),
                    em = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    destinatario = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    para = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    ensaio = table.Column<bool>(type: "boolean", nullable: false),
                    estado = table.Column<int>(type: "integer", nullable: false),
                    erro = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_envios_de_recibos", x => x.id);
                    // Restrict means a payment that still has send rows cannot be deleted until
                    // those rows are removed.
                    table.ForeignKey(
                        name: "fk_envios_de_recibos_pagamentos_pagamento_id",
                        column: x => x.pagamento_id,
                        principalTable: "pagamentos",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // de and para are integers with no check between them. valor is numeric(12,2) and
            // anulada marks a cancelled transfer without deleting its row.
            migrationBuilder.CreateTable(
                name: "transferencias_entre_contas",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false),
                    condominio_id = table.Column<Guid>(type: "uuid", nullable: false),
                    data = table.Column<DateOnly>(type: "date", nullable: false),
                    de = table.Column<int>(type: "integer", nullable: false),
                    para = table.Column<int>(type: "integer", nullable: false),
                    valor = table.Column<decimal>(type: "numeric(12,2)", precision: 12, scale: 2, nullable: false),
                    descricao = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    anulada = table.Column<bool>(type: "boolean", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_transferencias_entre_contas", x => x.id);
                    // Cascade: deleting a condominium deletes its transfers along with it.
                    table.ForeignKey(
                        name: "fk_transferencias_entre_contas_condominios_condominio_id",
                        column: x => x.condominio_id,
                        principalTable: "condominios",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index is not unique: it speeds lookups by resumo_do_convite but allows two
            // users to hold the same value.
            migrationBuilder.CreateIndex(
                name: "ix_utilizadores_resumo_do_convite",
                table: "utilizadores",
                column: "resumo_do_convite");

            migrationBuilder.CreateIndex(
                name: "ix_acessos_a_condominios_condomino_id",
                table: "acessos_a_condominios",
                column: "condomino_id");

            // pagamento_id comes first, so the index serves lookups of one payment's sends in
            // order of em, and also the checks behind the foreign key on pagamento_id.
            migrationBuilder.CreateIndex(
                name: "ix_envios_de_recibos_pagamento_id_em",
                table: "envios_de_recibos",
                columns: new[] { "pagamento_id", "em" });

            // The index leads with condominio_id, so it serves reading one condominium's transfers
            // by date.
            migrationBuilder.CreateIndex(
                name: "ix_transferencias_entre_contas_condominio_id_data",
                table: "transferencias_entre_contas",
                columns: new[] { "condominio_id", "data" });

            // SetNull: deleting a condomino keeps the access row and only clears its condomino_id.
            migrationBuilder.AddForeignKey(
                name: "fk_acessos_a_condominios_condominos_condomino_id",
                table: "acessos_a_condominios",
                column: "condomino_id",
                principalTable: "condominos",
                principalColumn: "id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is dropped first, before the index and column it rests on are removed below.
            migrationBuilder.DropForeignKey(
                name: "fk_acessos_a_condominios_condominos_condomino_id",
                table: "acessos_a_condominios");

            // Dropping the table loses every send record. Its key to pagamentos goes with it, so
            // payments are no longer held back by sends.
            migrationBuilder.DropTable(
                name: "envios_de_recibos");

            migrationBuilder.DropTable(
                name: "transferencias_entre_contas");

            migrationBuilder.DropIndex(
                name: "ix_utilizadores_resumo_do_convite",
                table: "utilizadores");

            migrationBuilder.DropIndex(
                name: "ix_acessos_a_condominios_condomino_id",
                table: "acessos_a_condominios");

            migrationBuilder.DropColumn(
                name: "convite_expira",
                table: "utilizadores");

            migrationBuilder.DropColumn(
                name: "resumo_do_convite",
                table: "utilizadores");

            migrationBuilder.DropColumn(
                name: "capital_seguro",
                table: "fracoes");

            migrationBuilder.DropColumn(
                name: "motivo_do_perdao",
                table: "encargos");

            migrationBuilder.DropColumn(
                name: "perdoado_em",
                table: "encargos");

            migrationBuilder.DropColumn(
                name: "valor_perdoado",
                table: "encargos");

            migrationBuilder.DropColumn(
                name: "conta_de_pagamento",
                table: "despesas");

            migrationBuilder.DropColumn(
                name: "data_da_acta",
                table: "despesas");

            migrationBuilder.DropColumn(
                name: "numero_da_acta",
                table: "despesas");

            migrationBuilder.DropColumn(
                name: "obra",
                table: "despesas");

            migrationBuilder.DropColumn(
                name: "enviar_por_email_ao_emitir",
                table: "dados_dos_recibos");

            migrationBuilder.DropColumn(
                name: "mensagem_ao_condomino",
                table: "dados_dos_recibos");

            migrationBuilder.DropColumn(
                name: "mensagem_de_pagamento",
                table: "dados_dos_recibos");

            migrationBuilder.DropColumn(
                name: "fundo_de_reserva_na_do_no_arranque",
                table: "condominios");

            migrationBuilder.DropColumn(
                name: "condomino_id",
                table: "acessos_a_condominios");

            migrationBuilder.DropColumn(
                name: "convidado_em",
                table: "acessos_a_condominios");

            // aderente_ao_seguro comes back not null with default false, so every fraction reads
            // false whatever value it had before Up. conta_bancaria comes back as NULL.
            migrationBuilder.AddColumn<bool>(
                name: "aderente_ao_seguro",
                table: "fracoes",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "conta_bancaria",
                table: "dados_dos_recibos",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);
        }
    }
}
