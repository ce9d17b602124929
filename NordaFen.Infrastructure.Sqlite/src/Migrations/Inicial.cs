/*
 * Reverts the database schema by dropping its tables one at a time through the EF Core migration
 * builder when this migration is rolled back. Each DropTable call removes one table together with
 * all of its rows, so nothing is kept after a rollback. The calls run in a fixed sequence that
 * ends with condominios.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace NordaFen.Infrastructure.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class Inicial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Order matters here: when SQLite foreign key enforcement is on, dropping a table that
            // rows in another table still reference fails. Any referencing table must therefore be
            // dropped above the table it points to.
            migrationBuilder.DropTable(
                name: "acessos_a_condominios");

            migrationBuilder.DropTable(
                name: "contas");

            migrationBuilder.DropTable(
                name: "conteudos_dos_documentos");

            migrationBuilder.DropTable(
                name: "dados_dos_recibos");

            migrationBuilder.DropTable(
                name: "despesas");

            migrationBuilder.DropTable(
                name: "envios_de_recibos");

            migrationBuilder.DropTable(
                name: "imputacoes");

            migrationBuilder.DropTable(
                name: "pdfs_dos_recibos");

            migrationBuilder.DropTable(
                name: "presencas");

            migrationBuilder.DropTable(
                name: "titularidades");

            migrationBuilder.DropTable(
                name: "tokens_de_renovacao");

            migrationBuilder.DropTable(
                name: "transferencias_entre_contas");

            // These three utilizadores_ tables are dropped well before utilizadores itself. Moving
            // utilizadores above them would break the ordering rule if they refer to it.
            migrationBuilder.DropTable(
                name: "utilizadores_claims");

            migrationBuilder.DropTable(
                name: "utilizadores_logins");

            migrationBuilder.DropTable(
                name: "utilizadores_tokens");

            migrationBuilder.DropTable(
                name: "valores_de_quota");

            migrationBuilder.DropTable(
                name: "votos");

            // When a table is added to the schema, its drop belongs above every table it
            // references. Otherwise a rollback can stop partway and leave some tables in place.
            migrationBuilder.DropTable(
                name: "documentos");

            migrationBuilder.DropTable(
                name: "fornecedores");

            migrationBuilder.DropTable(
                name: "rubricas_do_orcamento");

            migrationBuilder.DropTable(
                name: "encargos");

            migrationBuilder.DropTable(
                name: "utilizadores");

            migrationBuilder.DropTable(
                name: "deliberacoes");

            migrationBuilder.DropTable(
                name: "tipos_de_documento");

            migrationBuilder.DropTable(
                name: "orcamentos");

            migrationBuilder.DropTable(
                name: "emissoes_de_quotas");

            migrationBuilder.DropTable(
                name: "pagamentos");

            migrationBuilder.DropTable(
                name: "seguros_anuais");

            migrationBuilder.DropTable(
                name: "pontos_da_ordem_de_trabalhos");

            migrationBuilder.DropTable(
                name: "condominos");

            migrationBuilder.DropTable(
                name: "fracoes");

            migrationBuilder.DropTable(
                name: "assembleias");

            // condominios is dropped after every other table, so any table that refers to it is
            // already gone by this point.
            migrationBuilder.DropTable(
                name: "condominios");
        }
    }
}
