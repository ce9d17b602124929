#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace NordaFen.Infrastructure.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class Inicial : Migration
    {
    }
}
