using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Zaltaria.Prodigi.ProdigiCommon.Data.Migrations;

[DbContext(typeof(DataContext))]
[Migration("20260101000000_InitialCreate")]
public sealed class InitialCreate : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            name: "ExternalApplications",
            columns: table => new
            {
                Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                AppName = table.Column<string>(nullable: false),
                IconPath = table.Column<string>(nullable: false),
                LaunchPath = table.Column<string>(nullable: false),
                AppType = table.Column<int>(nullable: false),
                Position = table.Column<int>(nullable: false)
            },
            constraints: table => table.PrimaryKey("PK_ExternalApplications", x => x.Id));

        migrationBuilder.CreateTable(
            name: "CrashLogs",
            columns: table => new
            {
                Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                ApplicationName = table.Column<string>(nullable: false),
                TimeGenerated = table.Column<DateTime>(nullable: false),
                Message = table.Column<string>(nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_CrashLogs", x => x.Id));

        migrationBuilder.CreateTable(
            name: "SettingValues",
            columns: table => new
            {
                Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                Scope = table.Column<string>(nullable: false),
                Key = table.Column<string>(nullable: false),
                Value = table.Column<string>(nullable: false)
            },
            constraints: table => table.PrimaryKey("PK_SettingValues", x => x.Id));
    }
}
