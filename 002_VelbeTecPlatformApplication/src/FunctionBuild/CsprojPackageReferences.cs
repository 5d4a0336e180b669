using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.FunctionBuild;

/// <summary>
/// One NuGet package a customer bundle's own project declares for a build -- the immutable,
/// owned form every handoff layer copies by value (the payload's dependency list, the
/// stamper's generated project file) instead of keeping the declaring XML element. Version
/// null means an SDK package declared without a version, filled in when the list is resolved
/// for a build.
/// </summary>
public sealed record UserPackageReference(string Id, string Version);

/// <summary>
/// The package identity rule for customer bundles: a bundle declares its own NuGet package
/// dependencies in the .csproj it packs, as PackageReference items with Include + Version.
/// The function build trusts exactly that, so the dependency review reads what the packager
/// sees, nothing more. Stamper and review share this one parser, so they always agree about
/// which dependencies a bundle carries.
/// </summary>
public static class CsprojPackageReferences
{
    /// <summary>The prefix-free aggregation package: target-framework reference set, runtime
    /// host provider, analyzers, build surface -- the whole developer surface in one
    /// framework-dependent package, versioned with the catalog. Customer bundles reference it
    /// like any other package; it is excluded from discovery, publication and the dependency
    /// review coverage rule (it IS the platform SDK).</summary>
    public const string SdkAggregatePackageId = "VelbeTec.Sdk";

    /// <summary>The module-package id prefix (VelbeTec.Sdk.Platform-bound-api and the rest), carrying
    /// one platform capability's binding-lifecycle module; the review allows exactly
    /// this id set and NuGet's resolver decides what a package reaches for.</summary>
    public const string SdkPackageIdPrefix = "VelbeTec.Sdk.";

    /// <summary>The platform SDK-side project-reference prefix a copied compatibility SDK
    /// .csproj uses: ProjectReference Include="../VelbeTec.Platform.Sdk/VelbeTec.Platform.Sdk.csproj"
    /// names the platform project directly, and a module reference names
    /// ../VelbeTec.Platform.Sdk.Platform-bound-api/... the same way.</summary>
    public const string PlatformSdkProjectPrefix = "VelbeTec.Platform.Sdk";

    /// <summary>The vendored platform-SDK directory; project files under it count as
    /// dependency sources.</summary>
    public const string VendorDirName = "_velbetec_vendor";

    /// <summary>The .csproj name the platform generates for a function build; a bundle file
    /// carrying this name is never read as dependency intent.</summary>
    public const string GeneratedProjectFileName = "UserFunction.csproj";

    /// <summary>
    /// The match ignores case, so "App.CSPROJ" counts as a project file.
    /// </summary>
    public static bool IsCsprojPath(string relativePath)
        => relativePath.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// MSBuild files that no build model may pick up on its own. NuGet restore and MSBuild
    /// import files like these from the build root, which makes them an invisible landing
    /// point for arbitrary MSBuild logic: custom item types and restore sources the review
    /// cannot see, Exec/Task/UsingTask code the restore and build execute. Refused outright --
    /// a customer bundle any pre-restore or build-time MSBuild entry point still ingests is an
    /// attack surface. Case-insensitive: the package build may run on a case-sensitive filesystem.
    /// </summary>
    private static readonly string[] ImplicitBuildFileNames =
    {
        "Directory.Build.props",
        "Directory.Build.targets",
        "Directory.Build.rsp",
        "Directory.Packages.props",
        // Solution-scoped MSBuild entry points.
        "Directory.Solution.props",
        "Directory.Solution.targets",
        "MSBuild.rsp",
    };

    /// <summary>
    /// Throws when the source set carries any file nothing in the build requested: an MSBuild
    /// file from <see cref="ImplicitBuildFileNames"/>. The bundle's freedom is its code and its
    /// reviewed PackageReference items, not arbitrary build logic.
    /// </summary>
    public static void EnsureNoImplicitBuildFiles(IEnumerable<string> relativePaths)
    {
        // The matches are de-duplicated and sorted so the rejection message is the same for the
        // same bundle.
        var refused = relativePaths
            .Where(IsImplicitBuildFile)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (refused.Count == 0)
            return;
        throw Reject(
            "the bundle carries MSBuild files the build imports on its own: "
            + string.Join(", ", refused)
            + ". Those run arbitrary targets inside the platform's build, so they are "
              + "refused -- the PackageReference review this build performs cannot see them. "
              + "Declare dependencies as Include + Version PackageReference items in your own "
              + "project file instead.");
    }

    public static bool IsImplicitBuildFile(string relativePath)
    {
        // Both separators are accepted, and only the last segment is compared. An implicit build
        // file is refused at any depth.
        var segments = relativePath.Replace('\\', '/').Split('/');
        var name = segments[^1];
        return ImplicitBuildFileNames.Any(known => name.Equals(known, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Bundle-side project files a build reads dependencies from: a .csproj at the bundle root
    /// other than <see cref="GeneratedProjectFileName"/>, which is excluded as defensive pruning
    /// (a hostile bundle may still ship one and it must not be read as dependency intent).
    ///
    /// Vendored SDK copies (_velbetec_vendor/...) DO count as project files: their dependencies
    /// join the review's pool by plain union, and their references to the platform SDK are
    /// recognised by <see cref="IsPlatformSdkProjectReference"/>.
    /// </summary>
    public static bool IsDependencySourcePath(string relativePath)
    {
        if (!IsCsprojPath(relativePath))
            return false;
        // A leading "./" is stripped, so "./App.csproj" counts as a root project.
        var normalized = relativePath.Replace('\\', '/').TrimStart('.', '/');
        if (normalized.StartsWith(VendorDirName + "/", StringComparison.OrdinalIgnoreCase))
            return true;
        // Project files nested outside the vendor directory are never dependency sources.
        if (normalized.Contains('/'))
            return false;
        return !normalized.Equals(GeneratedProjectFileName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Whether a PackageReference id is the <c>VelbeTec.Sdk</c> aggregate or one of
    /// its <c>VelbeTec.Sdk.*</c> module packages.</summary>
    public static bool IsSdkPackage(string id)
        => id.Equals(SdkAggregatePackageId, StringComparison.OrdinalIgnoreCase)
           || id.StartsWith(SdkPackageIdPrefix, StringComparison.OrdinalIgnoreCase);

    // SDK-side project names that are not package ids. Used as a PackageReference id they are rejected; references
    // to the PLATFORM sdk project must instead appear as ProjectReference and are recognised by IsPlatformSdkProjectReference.
    private static readonly string[] PlatformSdkProjectNamesUsedAsPackageIds = { "Platform.Sdk" };
    private static readonly string[] PlatformSdkProjectNamePrefixes = { PlatformSdkProjectPrefix };

    /// <summary>
    /// Gathers the package reference list from the packed declaring project(s): every <c>PackageReference</c> carrying an <c>Include</c> (or
    /// <c>Update</c>) and a literal <c>Version</c>, plus SDK packages declared without a version, across all dependency source files. Returned
    /// sorted by package id with duplicates merged.
    ///
    /// Throws <see cref="DomainException"/>(422) for a customer project dependency shape the review cannot cover: a PackageReference without an id,
    /// a non-SDK PackageReference without a version, a platform SDK project name used as a package id, or a mangled XML file -- the review is the
    /// trust boundary, so an unparseable declaration rejects instead of blessing an unknown dependency. Two source projects declaring the same
    /// package at different versions is also rejected, except that a declaration that omits the version is treated as the same request.
    /// </summary>
    public static IReadOnlyList<UserPackageReference> Collect(
        IEnumerable<KeyValuePair<string, string>> sourceFiles)
    {
        var merged = new Dictionary<string, UserPackageReference>(StringComparer.OrdinalIgnoreCase);
        var origin = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Files are walked in path order. This makes first-seen wins and the file named in the
        // conflict message the same on every run.
        foreach (var (path, content) in sourceFiles.Where(f => IsDependencySourcePath(f.Key))
                                          .OrderBy(f => f.Key, StringComparer.OrdinalIgnoreCase))
        {
            foreach (var reference in ParseOne(path, content))
            {
                // Merge rules: the first declaration is kept. A later versioned one replaces an
                // unversioned one, and a later unversioned one is ignored.
                if (!merged.TryGetValue(reference.Id, out var existing))
                {
                    merged[reference.Id] = reference;
                    origin[reference.Id] = path;
                    continue;
                }
                if (existing.Version is null)
                {
                    if (reference.Version is not null)
                    {
                        merged[reference.Id] = reference;
                        origin[reference.Id] = path;
                    }
                    continue;
                }
                // Versions are compared as text, ignoring case. "1.0" and "1.0.0" therefore
                // conflict. The same rule also applies to two declarations inside one file.
                if (reference.Version is not null &&
                    !string.Equals(existing.Version, reference.Version, StringComparison.OrdinalIgnoreCase))
                    throw Reject(
                        $"package '{reference.Id}' is pinned to two different versions: " +
                        $"'{existing.Version}' in {origin[reference.Id]} and '{reference.Version}' in {path}. " +
                        "Use the same version in every project of the bundle.");
            }
        }
        return merged.Values.OrderBy(p => p.Id, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// The SDK version the bundle's <c>VelbeTec.Sdk</c> declaration pins, or <paramref name="fallbackSdkVersion"/>
    /// when the bundle declares none.
    /// </summary>
    public static string ResolveSdkVersion(
        IReadOnlyList<UserPackageReference> references,
        string fallbackSdkVersion)
    {
        var declared = references
            .FirstOrDefault(r => r.Id.Equals(SdkAggregatePackageId, StringComparison.OrdinalIgnoreCase));

        // A VelbeTec.Sdk declaration without a version also falls back.
        return declared?.Version ?? fallbackSdkVersion;
    }

    /// <summary>True when a ProjectReference's file name starts with <see cref="PlatformSdkProjectPrefix"/> and ends in .csproj:
    /// the platform SDK project or one of its module projects, e.g. ../VelbeTec.Platform.Sdk/VelbeTec.Platform.Sdk.csproj.
    /// None of those resolve against real packages; each dependency flows through PackageReference relationships instead.</summary>
    public static bool IsPlatformSdkProjectReference(string include)
    {
        var segments = include.Replace('\\', '/').Split('/');
        var name = segments[^1];
        return name.StartsWith(PlatformSdkProjectPrefix, StringComparison.OrdinalIgnoreCase)
            && name.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The package id a platform SDK ProjectReference include stands for: <c>VelbeTec.Platform.Sdk.Platform-bound-api.csproj</c> gives back
    /// VelbeTec.Sdk.Platform-bound-api, and <c>VelbeTec.Platform.Sdk.csproj</c> gives back VelbeTec.Sdk. The package id is inferred from
    /// the project file name.
    /// </summary>
    public static string PlatformSdkPackageIdFor(string include)
    {
        var segments = include.Replace('\\', '/').Split('/');
        var projectName = segments[^1];
        // Precondition: IsPlatformSdkProjectReference(include) is true. Otherwise a name shorter
        // than the prefix makes Substring throw.
        var trimmed = projectName.Substring(0, projectName.Length - ".csproj".Length);
        // For example, "VelbeTec.Platform.Sdk.Platform-bound-api.csproj" is trimmed to
        // ".Platform-bound-api" and becomes "VelbeTec.Sdk.Platform-bound-api".
        return SdkAggregatePackageId + trimmed.Substring(PlatformSdkProjectPrefix.Length);
    }

    /// <summary>The module package ids named by platform SDK ProjectReferences across the dependency source files; the
    /// aggregation package itself is left out.</summary>
    public static IReadOnlyList<string> CollectPlatformSdkModulePackageIds(
        IEnumerable<KeyValuePair<string, string>> sourceFiles)
    {
        var ids = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (path, content) in sourceFiles.Where(f => IsDependencySourcePath(f.Key))
                                          .OrderBy(f => f.Key, StringComparer.OrdinalIgnoreCase))
        {
            foreach (var include in ParseProjectReferenceIncludes(path, content))
            {
                if (!IsPlatformSdkProjectReference(include))
                    continue;
                var packageId = PlatformSdkPackageIdFor(include);
                // The aggregate is added by ResolveForBuild in every case, so only module ids are
                // collected here.
                if (packageId.Equals(SdkAggregatePackageId, StringComparison.OrdinalIgnoreCase))
                    continue;
                ids.Add(packageId);
            }
        }
        return ids.ToList();
    }

    private static IEnumerable<string> ParseProjectReferenceIncludes(string path, string content)
    {
        XDocument document;
        try
        {
            document = XDocument.Parse(content);
        }
        catch (XmlException exception)
        {
            throw Reject($"{path} is not valid XML: {exception.Message}");
        }

        // Elements are matched by local name, so namespaced MSBuild project files are read as
        // well. Blank includes are dropped.
        return document.Descendants()
            .Where(e => e.Name.LocalName == "ProjectReference")
            .Select(e => AttributeValue(e, "Include"))
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v!.Trim())
            .ToList();
    }

    // True when the name is an SDK project name a customer project reaches for but that is not a package id.
    // Such references must instead cross in as ProjectReference.
    private static bool IsPlatformSdkProjectNameUsedAsPackageId(string id)
    {
        // Any id starting with "VelbeTec.Platform.Sdk" is refused as a package id, along with the
        // exact name "Platform.Sdk".
        return PlatformSdkProjectNamesUsedAsPackageIds.Any(known => id.Equals(known, StringComparison.OrdinalIgnoreCase))
               || PlatformSdkProjectNamePrefixes.Any(prefix => id.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
    }

    private static IEnumerable<UserPackageReference> ParseOne(string path, string content)
    {
        XDocument document;
        try
        {
            document = XDocument.Parse(content);
        }
        catch (XmlException exception)
        {
            throw Reject($"{path} is not valid XML: {exception.Message}");
        }

        var references = new List<UserPackageReference>();
        foreach (var element in document.Descendants().Where(e => e.Name.LocalName == "PackageReference"))
        {
            // When both attributes are present, Include takes precedence over Update.
            var id = AttributeValue(element, "Include") ?? AttributeValue(element, "Update");
            if (string.IsNullOrWhiteSpace(id))
                throw Reject($"{path} declares a <PackageReference> without an Include attribute.");
            id = id.Trim();

            // This check runs before the version check, so a project name is refused even when it
            // carries a Version.
            if (IsPlatformSdkProjectNameUsedAsPackageId(id))
                throw Reject(
                    $"{path} references '{id}', which is a platform SDK project name, not a package id. " +
                    $"The SDK ships as the {SdkAggregatePackageId} package and the " +
                    $"{SdkPackageIdPrefix}<Module> packages; " +
                    "reference those, at the version you build against.");

            var version = AttributeValue(element, "Version");
            if (string.IsNullOrWhiteSpace(version))
            {
                // An SDK package declared without a Version is kept with a null version; the SDK version
                // is filled in when the list is resolved for a build.
                if (IsSdkPackage(id))
                {
                    // The null version is filled by ResolveForBuild. RenderItems throws if it
                    // still arrives there.
                    references.Add(new UserPackageReference(id, Version: null));
                    continue;
                }
                throw Reject($"{path} declares <PackageReference Include=\"{id}\"> without a Version attribute. " +
                             "Only the Include + Version attribute form is supported for function dependencies.");
            }

            references.Add(new UserPackageReference(id, version.Trim()));
        }
        return references;
    }

    /// <summary>
    /// Renders the reviewed references to the <c>&lt;PackageReference&gt;</c> items the generated project file
    /// carries, each indented by <paramref name="indent"/> and led by a newline so the caller's placeholder sits on
    /// its own line. Empty input yields an empty string (the placeholder collapses to nothing), keeping an SDK-only
    /// project dependency-free. References without a version are rejected.
    /// </summary>
    public static string RenderItems(IReadOnlyList<UserPackageReference> references, string indent)
    {
        if (references.Count == 0)
            return string.Empty;

        // XAttribute escapes the id and version, and each item is preceded by "\n" alone.
        return string.Concat(references.Select(r =>
            "\n" + indent + new XElement("PackageReference",
                new XAttribute("Include", r.Id),
                new XAttribute("Version", r.Version ?? throw new InvalidOperationException(
                    $"package '{r.Id}' has no version to render; resolve the list with {nameof(ResolveForBuild)} first.")))));
    }

    /// <summary>
    /// The package list a build restores: the collected references with missing versions filled by the resolved SDK
    /// version, the <c>VelbeTec.Sdk</c> id in any case folded to its canonical form (and added when undeclared), plus
    /// every platform module package named by a ProjectReference.
    /// </summary>
    public static IReadOnlyList<UserPackageReference> ResolveForBuild(
        IEnumerable<KeyValuePair<string, string>> sourceFiles,
        string fallbackSdkVersion)
    {
        // Materialized once, because Collect and CollectPlatformSdkModulePackageIds each enumerate
        // the sources.
        var sources = sourceFiles as IReadOnlyCollection<KeyValuePair<string, string>>
                      ?? sourceFiles.ToList();
        var collected = Collect(sources);
        var sdkVersion = ResolveSdkVersion(collected, fallbackSdkVersion);

        var resolved = new Dictionary<string, UserPackageReference>(StringComparer.OrdinalIgnoreCase);
        foreach (var reference in collected)
        {
            // VelbeTec.Sdk in any case folds to the canonical identity; every other id stays verbatim.
            var id = reference.Id.Equals(SdkAggregatePackageId, StringComparison.OrdinalIgnoreCase)
                ? SdkAggregatePackageId
                : reference.Id;
            // Collect already merged ids regardless of case, so each id, including VelbeTec.Sdk,
            // appears once and no entry is overwritten.
            resolved[id] = new UserPackageReference(id, reference.Version ?? sdkVersion);
        }
        // Undeclared bundles default to the canonical identity.
        if (!resolved.ContainsKey(SdkAggregatePackageId))
            resolved[SdkAggregatePackageId] = new UserPackageReference(SdkAggregatePackageId, sdkVersion);
        foreach (var moduleId in CollectPlatformSdkModulePackageIds(sources))
        {
            // An explicit PackageReference version of a module wins over the SDK version implied
            // by its ProjectReference.
            if (!resolved.ContainsKey(moduleId))
                resolved[moduleId] = new UserPackageReference(moduleId, sdkVersion);
        }
        return resolved.Values.OrderBy(p => p.Id, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// The first attribute with a matching local name is used, whatever its namespace.
    /// </summary>
    private static string? AttributeValue(XElement element, string name)
        => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

    /// <summary>
    /// Every dependency-shape rejection shares status 422 and the "invalid_manifest" code.
    /// </summary>
    private static DomainException Reject(string detail) => new(
        422, "invalid_manifest", "Invalid project dependencies", detail);
}
