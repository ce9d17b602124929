/*
 * Undoes the document archive migration in its EF Core Down step by dropping three tables:
 * contents first, then documents, then document types.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace NordaFen.Infrastructure.Data.Migrations
{
    /// <inheritdoc />
    public partial class ArquivoDeDocumentos : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also deletes every row stored in it.
            migrationBuilder.DropTable(
                name: "conteudos_dos_documentos");

            migrationBuilder.DropTable(
                name: "documentos");

            migrationBuilder.DropTable(
                name: "tipos_de_documento");
        }
    }
}
