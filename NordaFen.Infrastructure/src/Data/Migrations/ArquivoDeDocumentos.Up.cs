using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

#pragma warning disable CA1814 // Prefira matrizes retangulares a matrizes de matrizes

namespace NordaFen.Infrastructure.Data.Migrations;

/// <inheritdoc />
[DbContext(typeof(NordaFenDbContext))]
[Migration("20260926171239_ArquivoDeDocumentos")]
public partial class ArquivoDeDocumentos : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Types first, then documents, then their contents: each table is created after the
        // tables its foreign keys point to.
        migrationBuilder.CreateTable(
            name: "tipos_de_documento",
            columns: table => new
            {
                id = table.Column<Guid>(type: "uuid", nullable: false),
                condominio_id = table.Column<Guid>(type: "uuid", nullable: false),
                nome = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                // xmin is PostgreSQL's system column holding the id of the transaction that last
                // wrote the row. As the row version, EF compares it on update and delete, so a row
                // changed since it was read is left untouched and the save fails with a
                // concurrency error.
                table.PrimaryKey("pk_tipos_de_documento", x => x.id);
                // Deleting a condominio removes its document types with it.
                table.ForeignKey(
                    name: "fk_tipos_de_documento_condominios_condominio_id",
                    column: x => x.condominio_id,
                    principalTable: "condominios",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        migrationBuilder.CreateTable(
            name: "documentos",
            columns: table => new
            {
                id = table.Column<Guid>(type: "uuid", nullable: false),
                condominio_id = table.Column<Guid>(type: "uuid", nullable: false),
                tipo_id = table.Column<Guid>(type: "uuid", nullable: false),
                titulo = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                data = table.Column<DateOnly>(type: "date", nullable: false),
                visivel_aos_condominos = table.Column<bool>(type: "boolean", nullable: false),
                nome_do_ficheiro = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                tipo_de_conteudo = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                tamanho = table.Column<long>(type: "bigint", nullable: false),
                carregado_em = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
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
                // Restrict: PostgreSQL rejects deleting a type that any document still references,
                // rather than deleting those documents.
                table.ForeignKey(
                    name: "fk_documentos_tipos_de_documento_tipo_id",
                    column: x => x.tipo_id,
                    principalTable: "tipos_de_documento",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Restrict);
            });

        // The file bytes get their own table, so queries over documentos never read bytea data.
        migrationBuilder.CreateTable(
            name: "conteudos_dos_documentos",
            columns: table => new
            {
                documento_id = table.Column<Guid>(type: "uuid", nullable: false),
                condominio_id = table.Column<Guid>(type: "uuid", nullable: false),
                bytes = table.Column<byte[]>(type: "bytea", nullable: false)
            },
            constraints: table =>
            {
                // Keyed by documento_id alone, so a document has at most one contents row. The
                // cascade below removes it together with its document.
                table.PrimaryKey("pk_conteudos_dos_documentos", x => x.documento_id);
                table.ForeignKey(
                    name: "fk_conteudos_dos_documentos_documentos_documento_id",
                    column: x => x.documento_id,
                    principalTable: "documentos",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Serves listing a condominio's documents by date. condominio_id leads, so a query that
        // filters only on data cannot seek on this index.
        migrationBuilder.CreateIndex(
            name: "ix_documentos_condominio_id_data",
            table: "documentos",
            columns: new[] { "condominio_id", "data" });

        // PostgreSQL does not index referencing columns by itself. Without this index, the
        // restrict check on deleting a type scans all of documentos.
        migrationBuilder.CreateIndex(
            name: "ix_documentos_tipo_id",
            table: "documentos",
            column: "tipo_id");

        // A type name is unique within a condominio but may repeat across condominios. Inserting a
        // second type with the same name in one condominio fails.
        migrationBuilder.CreateIndex(
            name: "ix_tipos_de_documento_condominio_id_nome",
            table: "tipos_de_documento",
            columns: new[] { "condominio_id", "nome" },
            unique: true);
    }
}
