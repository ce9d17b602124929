/*
 * Builds part of the Inicial migration's schema for the imputacoes table: a holder for its column
 * builders and a Configure step that adds the table's primary key and foreign keys. Configure
 * picks columns through the holder's properties, so it is meant to be passed the CreateTable
 * builder that produced them.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace NordaFen.Infrastructure.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class Inicial : Migration
    {
        /// <summary>
        /// The constraint lambdas in Configure pick their columns through these three properties.
        /// </summary>
        private sealed class ImputacaoColunas
        {
            public global::Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<global::Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation> pagamento_id { get; set; }

            public global::Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<global::Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation> encargo_id { get; set; }

            public global::Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<global::Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation> valor { get; set; }
        }

        private sealed partial class ImputacoesConstraints
        {
            internal void Configure(global::Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.CreateTableBuilder<ImputacaoColunas> table)
            {
                // Composite key on both ids, so each pagamento_id and encargo_id pair can appear
                // only once.
                table.PrimaryKey("pk_imputacoes", x => new { x.pagamento_id, x.encargo_id });
                // Restrict: deleting an encargo that a row here still references is rejected.
                table.ForeignKey(
                        name: "fk_imputacoes_encargos_encargo_id",
                        column: x => x.encargo_id,
                        principalTable: "encargos",
                        principalColumn: "id",
                        onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
                // Cascade: deleting a pagamento also deletes every row here that points to it.
                table.ForeignKey(
                        name: "fk_imputacoes_pagamentos_pagamento_id",
                        column: x => x.pagamento_id,
                        principalTable: "pagamentos",
                        principalColumn: "id",
                        onDelete: global::Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
            }
        }
    }
}
