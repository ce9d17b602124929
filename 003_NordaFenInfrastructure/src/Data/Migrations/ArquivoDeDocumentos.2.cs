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
}
