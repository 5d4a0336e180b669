using System.Reflection;
using System.Xml.Linq;
using VelbeTec.Platform.Application.FunctionBuild;
using VelbeTec.Platform.Domain;

namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>
/// Materialises a new game-function project from the embedded templates under
/// <c>Platform.Cli/Scaffolding/Templates/</c>. Keep the contract boring:
/// every emitted file lands at the relative path the template names, with <c>{{TOKEN}}</c> replaced
/// and nothing else touched.
///
/// <para><b>SDK channel.</b> The channel chosen by the caller decides the version pin of the
/// <c>VelbeTec.Sdk</c> <c>PackageReference</c>. That reference is left out when the request already
/// references the SDK project directly.</para>
/// </summary>
public sealed class ProjectScaffolder
{
    private readonly SdkChannel _channel;

    /// <summary>
    /// Without an explicit channel, the SDK pin comes from the baked channel.
    /// </summary>
    public ProjectScaffolder() : this(SdkChannels.Baked) { }

    public ProjectScaffolder(SdkChannel channel) => _channel = channel;

    private static readonly Assembly Assembly = typeof(ProjectScaffolder).Assembly;

    internal const string BakedNugetFeedKey = "VelbeTecNugetFeed";

    /// <summary>
    /// Create a fresh game-function project under <paramref name="request"/>.TargetDirectory.
    /// Returns the absolute paths of every file written so the caller can confirm and report.
    /// Throws on I/O failure — partial output is left in place so the caller can inspect what was
    /// attempted.
    /// </summary>
    public IReadOnlyList<string> Scaffold(ScaffoldRequest request)
    {
        var written = new List<string>();
        // The target is made absolute before the reference paths are made relative to it. The same
        // folder is then used for every file.
        var target = Path.GetFullPath(request.TargetDirectory);
        Directory.CreateDirectory(target);

        // Hyphens become underscores, e.g. "my-game" gives "my_game".
        var slugToken = request.Slug.Replace('-', '_');
        // Any kind other than "game_server" is generated as a cloud function, and the same rule
        // picks kindDir and the entry file below.
        var entryClass = request.Kind == "game_server" ? "Server" : "Function";
        var vars = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["NAME"] = request.Name,
            ["SLUG"] = request.Slug,
            ["SLUG_TOKEN"] = slugToken,
            ["KIND"] = request.Kind,
            ["LANGUAGE"] = request.Language,
            ["ROOT_NAMESPACE"] = request.RootNamespace,
            ["ASSEMBLY_NAME"] = request.AssemblyName,
            ["ENTRY_CLASS"] = entryClass,
            ["PROJECT_REFERENCES"] = RenderProjectReferences(target, request.ProjectReferences),
            ["SDK_PACKAGE_REFERENCE"] = RenderSdkPackageReference(_channel, request.ProjectReferences),
            ["SDK_PROPS_IMPORT"] = RenderSdkPropsImport(target, request.ProjectReferences),
            ["SDK_VERSION"] = PlatformSdkVersion.Current,
            ["VELBETEC_FEED_LINE"] = RenderVelbeTecFeedLine(),
        };

        // Both kinds ship …tmpl projects emitting csproj named after the assembly; the per-kind entry
        // files differ only by class name and file. The pairing is explicit (not derived) so adding
        // a third kind needs one edit here, not a clever switch.
        var kindDir = request.Kind == "game_server" ? "game_server" : "cloud_function";
        var entryBase = request.Kind == "game_server" ? "server" : "function";
        var entryFile = request.Kind == "game_server" ? "Server.cs" : "Function.cs";
        var files = new List<(string Resource, string Relative)>
        {
            ($"{kindDir}.csproj.tmpl", $"{request.AssemblyName}.csproj"),
        };
        // Only the game server gets a Program.cs.
        if (request.Kind == "game_server")
        {
            files.Add(($"{kindDir}.program.tmpl", "Program.cs"));
        }
        files.AddRange(new (string Resource, string Relative)[]
        {
            ($"{kindDir}.{entryBase}.tmpl", entryFile),
            ("platform.json.tmpl", "platform.json"),
            ("env.local.example.tmpl", ".env.local.example"),
            ("gitignore.tmpl", ".gitignore"),
            ("nuget.config.tmpl", "nuget.config"),
            ("launchSettings.json.tmpl", Path.Combine("Properties", "launchSettings.json")),
        });

        // Files are written in list order, csproj first, and existing files are overwritten. A
        // failure leaves the earlier files on disk.
        foreach (var (resource, relative) in files)
        {
            var rendered = Render(LoadTemplate(resource), vars);
            var destination = Path.Combine(target, relative);
            // Needed for Properties/launchSettings.json. The directory is never null here because
            // destination always sits under target.
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            File.WriteAllText(destination, rendered);
            written.Add(destination);
        }

        return written;
    }

    public IReadOnlyList<string> ScaffoldSharedLibrary(string projectDirectory, string projectName)
    {
        var target = Path.GetFullPath(projectDirectory);
        Directory.CreateDirectory(target);

        var vars = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["PROJECT_NAME"] = projectName,
        };

        var path = Path.Combine(target, projectName + ".csproj");
        // An existing csproj of the same name is overwritten.
        File.WriteAllText(path, Render(LoadTemplate("shared_library.csproj.tmpl"), vars));
        return new[] { path };
    }

    public string RenderTemplate(string resource, IReadOnlyDictionary<string, string> vars)
    {
        return Render(LoadTemplate(resource), vars);
    }

    /// <summary>
    /// The <c>PackageReference</c> item (4-space indent, leading newline) appended inside the
    /// csproj's <c>ItemGroup</c>, pinned to the version for <paramref name="channel"/>.
    /// </summary>
    internal static string SdkPackageReferenceItem(SdkChannel channel)
    {
        var pin = SdkChannels.SdkPackagePin(channel);
        var item = new XElement("PackageReference",
            new XAttribute("Include", "VelbeTec.Sdk"),
            new XAttribute("Version", pin));
        // The leading newline and indent let an empty result leave the template's ItemGroup
        // untouched.
        return "\n    " + item.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// When the request already wires a <c>ProjectReference</c> to the SDK,
    /// a <c>PackageReference</c> would be a duplicate assembly identity. Suppress it in that case
    /// regardless of channel.
    /// </summary>
    internal static string RenderSdkPackageReference(SdkChannel channel, IReadOnlyList<string>? absoluteProjectPaths)
    {
        // Only the file name is compared, case-insensitively, so any folder holding
        // VelbeTec.Platform.Sdk.csproj counts as the SDK project.
        if (absoluteProjectPaths is not null && absoluteProjectPaths.Any(p =>
                Path.GetFileName(p).Equals("VelbeTec.Platform.Sdk.csproj", StringComparison.OrdinalIgnoreCase)))
        {
            return string.Empty;
        }

        return SdkPackageReferenceItem(channel);
    }

    /// <summary>
    /// Effective NuGet feed URL for the generated <c>nuget.config</c>'s <c>velbetec</c> source: a
    /// runtime <c>VELBETEC_NUGET_FEED</c> override when set, else the value baked into
    /// this library at build time, else empty. The result is trimmed. Never throws.
    /// </summary>
    internal static string ResolveVelbeTecFeedUrl()
    {
        var envValue = Environment.GetEnvironmentVariable("VELBETEC_NUGET_FEED");
        // An environment variable set to an empty string still beats the baked value, because ??
        // falls through only on null. A blank or whitespace value trims to empty, and the feed
        // line is then dropped.
        var url = envValue
            ?? Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == BakedNugetFeedKey)?.Value
            ?? string.Empty;
        return url.Trim();
    }

    /// <summary>
    /// The <c>velbetec</c> <c>&lt;add&gt;</c> element (4-space indent, leading newline) for
    /// the generated <c>nuget.config</c>, or empty when no feed URL is available.
    /// </summary>
    internal static string RenderVelbeTecFeedLine()
    {
        var url = ResolveVelbeTecFeedUrl();
        if (url.Length == 0)
        {
            return string.Empty;
        }

        // Building the element with XElement XML-escapes the URL, so a character such as & lands
        // as &amp; in nuget.config.
        var add = new XElement("add",
            new XAttribute("key", "velbetec"),
            new XAttribute("value", url));
        return "\n    " + add.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// The <c>Import</c> element (2-space indent, leading blank line) emitted when the request
    /// references the SDK project directly.
    ///
    /// <para>The relative path resolves <c>build/VelbeTec.Sdk.Functions.props</c> inside the
    /// companion <c>VelbeTec.Platform.Sdk.Functions</c> project folder sitting next to the Sdk project
    /// folder the caller points at.</para>
    /// </summary>
    internal static string RenderSdkPropsImport(string projectDirectory, IReadOnlyList<string>? absoluteProjectPaths)
    {
        var sdkPath = absoluteProjectPaths?.FirstOrDefault(p =>
            Path.GetFileName(p).Equals("VelbeTec.Platform.Sdk.csproj", StringComparison.OrdinalIgnoreCase));
        if (sdkPath is null)
        {
            return string.Empty;
        }

        // Two directory hops from the csproj reach the folder holding the Sdk project folder, e.g.
        // /src/VelbeTec.Platform.Sdk/VelbeTec.Platform.Sdk.csproj gives /src. Null only comes back
        // when the path is too shallow to climb twice, and then no import is emitted.
        var sdkDir = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(sdkPath)));
        if (sdkDir is null)
        {
            return string.Empty;
        }

        var functionsProps = Path.Combine(sdkDir, "VelbeTec.Platform.Sdk.Functions", "build", "VelbeTec.Sdk.Functions.props");
        // The path is relative to the generated project folder, so it keeps working if both trees
        // move together.
        var relativeFromProject = Path.GetRelativePath(projectDirectory, functionsProps)
            .Replace('/', Path.DirectorySeparatorChar);

        var import = new XElement("Import", new XAttribute("Project", relativeFromProject));
        return "\n\n  " + import.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Renders one sibling <c>ProjectReference</c> per absolute path. Each path is made relative
    /// to <paramref name="projectDirectory"/> via <see cref="Path.GetRelativePath(string,string)"/>.
    /// Each line is emitted with 4-space indent and a leading newline.
    /// </summary>
    internal static string RenderProjectReferences(string projectDirectory, IReadOnlyList<string>? absoluteProjectPaths)
    {
        if (absoluteProjectPaths is null || absoluteProjectPaths.Count == 0)
        {
            return string.Empty;
        }

        return string.Concat(absoluteProjectPaths.Select(target =>
        {
            // Forward slashes become the native separator, so every emitted path uses one
            // separator style.
            var relative = Path.GetRelativePath(projectDirectory, target).Replace('/', Path.DirectorySeparatorChar);
            var item = new XElement("ProjectReference", new XAttribute("Include", relative));
            return "\n    " + item.ToString(SaveOptions.DisableFormatting);
        }));
    }

    private static string LoadTemplate(string name)
    {
        var resource = "VelbeTec.Platform.Cli.Scaffolding.Templates." + name;
        // The resource name is the namespace-style prefix plus the template file name. The error
        // lists every embedded name so a misnamed template is easy to spot.
        using var stream = Assembly.GetManifestResourceStream(resource)
            ?? throw new InvalidOperationException(
                $"Template not embedded: {resource}. Available: {string.Join(", ", Assembly.GetManifestResourceNames())}");
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static string Render(string template, IReadOnlyDictionary<string, string> vars)
    {
        var sb = new System.Text.StringBuilder(template);
        // Tokens with no key in vars stay verbatim in the output. Each key replaces every
        // occurrence of its token in the whole template.
        foreach (var (key, value) in vars)
        {
            sb.Replace("{{" + key + "}}", value);
        }
        return sb.ToString();
    }
}
