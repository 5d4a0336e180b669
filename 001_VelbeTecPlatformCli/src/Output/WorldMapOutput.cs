/*
 * Renders one world map's servers as a table with one row per entry in its servers array, listing
 * chunk ids comma-joined and escaping every cell for Spectre markup.
 */
using System.Text.Json;
using Spectre.Console;

namespace VelbeTec.Platform.Cli.Output;

/// <summary>Human-readable world-map views.</summary>
internal static class WorldMapOutput
{
    public static void RenderServers(JsonElement map)
    {
        var table = new Table().AddColumn("server").AddColumn("chunks").AddColumn("pop").AddColumn("state").AddColumn("room");
        foreach (var item in map.GetProperty("servers").EnumerateArray())
        {
            table.AddRow(
                Markup.Escape(item.GetProperty("id").GetString() ?? ""),
                Markup.Escape(string.Join(", ", item.GetProperty("chunks").EnumerateArray().Select(c => c.GetString()))),
                Markup.Escape(Text(item, "pop") ?? "—"),
                Markup.Escape(Text(item, "state") ?? ""),
                Markup.Escape(Text(item, "room_name") ?? "—"));
        }
        CliOutput.Render(table);
    }

    /// <summary>
    /// Returns null when the property is absent or is not a JSON string, so a numeric pop shows as
    /// a dash instead of throwing.
    /// </summary>
    private static string? Text(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
