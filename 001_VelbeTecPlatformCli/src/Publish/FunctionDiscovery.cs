using System.Text.Json;
using VelbeTec.Platform.Application.FunctionBuild;
using VelbeTec.Platform.Cli.Deploy;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli.Publish;

/// <summary>One function folder found under a solution root: where it lives and how the platform knows it.</summary>
public sealed record LocalFunction(
    string Directory,
    string Slug,
    string Kind,
    string Language,
    string ManifestPath);

/// <summary>
/// Finds the function manifests in a solution's source tree.
///
/// The directory a manifest lives in is the source directory (the "platform.json directory"),
/// and it is the directory bundled, validated, packed and deployed; the slug is the name the platform knows it by.
///
/// Directories the build treats as build output (bin / obj) or vendored third-party code (node_modules) are skipped:
/// a manifest inside one is a copy, not a source, and deploying the copy is never what the author means.
/// </summary>
public static class FunctionDiscovery
{
    public const string ManifestFileName = "platform.json";

    private static readonly string[] SkippedDirectories =
    [
        "bin", "obj", "node_modules", "_velbetec_vendor", ".git", ".vs", ".idea", "_velbetec",
    ];

    /// <summary>Every function under <paramref name="root"/>, ordered by slug (ordinal).</summary>
    public static IReadOnlyList<LocalFunction> Enumerate(string root)
    {
        var rootFull = Path.GetFullPath(root);
        var found = new List<LocalFunction>();
        Walk(rootFull, found, depth: 0);

        // Two folders claiming one slug is refused here rather than deployed in last-wins order: the bundle key is
        // the slug, so accepting both would silently drop one of them.
        var bySlug = new Dictionary<string, LocalFunction>(StringComparer.Ordinal);
        // Duplicates are checked across the whole walk, so two manifests anywhere in the tree
        // collide, not just siblings; the error names both paths.
        foreach (var fn in found)
        {
            if (bySlug.TryGetValue(fn.Slug, out var existing))
            {
                throw new CliError(
                    $"two function manifests both claim the slug '{fn.Slug}'",
                    $"{existing.ManifestPath} and {fn.ManifestPath}.",
                    "a slug is the function's identity on the platform — give one of them a different name.",
                    "duplicate_function_slug", 1);
            }
            bySlug[fn.Slug] = fn;
        }

        // Ordering is by slug, not by walk order, so the result does not depend on how the file
        // system enumerates directories.
        return found.OrderBy(f => f.Slug, StringComparer.Ordinal).ToList();
    }

    private static void Walk(string directory, List<LocalFunction> found, int depth)
    {
        // Bounded so a symlink loop or an accidentally-recursive layout cannot hang the walk.
        if (depth > 12)
        {
            return;
        }

        var manifest = Path.Combine(directory, ManifestFileName);
        // A manifest does not stop the descent: a function folder may hold further function
        // folders beneath it.
        if (File.Exists(manifest))
        {
            found.Add(Read(directory, manifest));
        }

        foreach (var child in Directory.EnumerateDirectories(directory))
        {
            var name = Path.GetFileName(child);
            // Skipped names match case-insensitively, so "Bin" or "OBJ" are excluded as well; the
            // whole subtree under them is never visited.
            if (SkippedDirectories.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }
            Walk(child, found, depth + 1);
        }
    }

    private static LocalFunction Read(string directory, string manifestPath)
    {
        JsonDocument document;
        try
        {
            // Comments and trailing commas are accepted, so hand-edited manifests parse; any other
            // syntax error becomes an invalid_bundle CliError.
            document = JsonDocument.Parse(File.ReadAllText(manifestPath), new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            });
        }
        catch (JsonException ex)
        {
            throw new CliError(
                Path.GetFileName(directory) + "/" + ManifestFileName + " is not readable JSON",
                manifestPath + ": " + ex.Message,
                "fix the manifest, or move it out of the solution tree if it is not a function.",
                "invalid_bundle", 1);
        }

        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                throw new CliError(
                    Path.GetFileName(directory) + "/" + ManifestFileName + " is not a JSON object",
                    manifestPath,
                    "a function manifest is an object with name / kind / language.",
                    "invalid_bundle", 1);
            }

            // The same parse `velbetec check` runs. Running it here means one malformed platform.json fails
            // the whole operation up front — before any bundle is produced or any upload is attempted —
            // instead of surfacing mid-fleet after earlier functions were already replaced.
            try
            {
                DeployBundler.ReadManifestBindings(directory);
            }
            catch (ManifestValidationException ex)
            {
                throw CliErrors.InvalidManifest(ex, manifestPath);
            }

            // A missing, non-string or blank name falls back to the folder name, so two folders
            // with the same name and no explicit slug collide.
            var slug = ReadString(root, "name") ?? Path.GetFileName(directory);
            // Kind defaults to "cloud_function" when absent or blank.
            var kind = ReadString(root, "kind") ?? "cloud_function";
            var language = DeployBundler.ResolveLanguage(ReadString(root, "language"), directory);
            return new LocalFunction(directory, slug, kind, language, manifestPath);
        }
    }

    private static string? ReadString(JsonElement root, string name) =>
        root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
        && !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()!.Trim()
            : null;
}
