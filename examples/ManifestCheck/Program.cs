// Reads a function's platform.json as a platform host does before a deploy (job L1) and prints
// what it declares, or refuses it with every reason the reader gives (exit 1).
using VelbeTec.Platform.Application.FunctionBuild;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: ManifestCheck <path/to/platform.json>");
    return 2;
}

PlatformManifest manifest;
try
{
    manifest = PlatformManifestReader.Parse(File.ReadAllText(args[0]));
}
catch (Exception ex) when (ex is ManifestValidationException or IOException)
{
    Console.Error.WriteLine($"refused: {args[0]}");
    foreach (var reason in ex is ManifestValidationException { Errors.Count: > 0 } invalid ? invalid.Errors : [ex.Message])
        Console.Error.WriteLine($"  - {reason}");
    return 1;
}

Console.WriteLine($"function: {manifest.Name}");
Console.WriteLine($"kind:     {manifest.Kind} ({manifest.Language}, entry {manifest.Entry})");
var triggers = manifest.Triggers ?? [];
Console.WriteLine($"triggers: {triggers.Count}");
foreach (var t in triggers)
{
    var detail = t.Type switch
    {
        "scheduled" => $" cron '{t.Cron}' {PlatformManifestReader.ResolveTimezone(t.Timezone).Id}",
        PlatformManifestReader.DataTriggerType => $" entity {t.Entity} ops {string.Join(",", t.Ops ?? PlatformManifestReader.DefaultDataOps)}",
        _ => "",
    };
    Console.WriteLine($"  - {t.Type}{detail}{(t.Enabled ? "" : " (disabled)")}");
}
return 0;
