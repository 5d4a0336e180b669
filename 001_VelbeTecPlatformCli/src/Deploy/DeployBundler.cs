using System.Formats.Tar;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using VelbeTec.Platform.Application.FunctionBuild;
using VelbeTec.Platform.Cli.Output;
using Spectre.Console;

namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>
/// Pure helpers around <c>velbetec deploy</c>:
/// <list type="bullet">
/// <item>language resolution (<see cref="ResolveLanguage"/>)</item>
/// <item>source -&gt; <c>.tar.gz</c> bundling (POSIX paths, <c>/</c>-relative, exclusions for build outputs
///       and project metadata)</item>
/// <item>dry-run summarisation</item>
/// </list>. The only writes go to temporary staging directories and the target tarball.
/// </summary>
public static class DeployBundler
{
    /// <summary>Directory inside the bundle that holds the vendored dependencies.</summary>
    public const string VendorDirName = "_velbetec_vendor";

    /// <summary>
    /// This caps how deep both the file: dependency recursion and the ProjectReference walk go.
    /// </summary>
    private const int MaxVendorDepth = 8;

    /// <summary>
    /// Builds the dry-run description <c>velbetec deploy --dry-run</c> prints: what would be deployed and
    /// with what configuration. It stages the bundle exactly as a real deploy would, so the reported size
    /// is the size of the files a deploy would upload.
    /// </summary>
    public static DryRunResult BuildDryRunResult(DeployRequest request)
    {
        // This stays null until staging returns, so the finally block only deletes a directory
        // that staging handed back.
        string? stagedDir = null;
        try
        {
            // The manifest must already be readable here -- otherwise the operator would learn what ships
            // only after triggering a real build.
            ReadManifestBindings(request.Source);

            var (bundled, _) = StageWithVendoredDeps(request.Source, request.Language);
            stagedDir = bundled;

            // .NET only: validate the package references of the staged bundle now, so the operator learns
            // about a bad/unpinned/unresolvable reference before triggering a build.
            var packageReferences = request.Language == "csharp"
                ? ValidateStagedPackageReferences(bundled)
                : [];

            var (bundleBytes, fileCount) = ComputeBundleStats(bundled);
            var vendoredProjects = ListVendoredProjectNames(bundled, request.Language);

            return new DryRunResult(request.Slug, request.Kind, request.Language, request.Env, request.Tag,
                fileCount, bundleBytes, vendoredProjects, packageReferences);
        }
        finally
        {
            if (stagedDir is not null)
            {
                try
                {
                    // Cleanup failures are swallowed so they cannot replace the dry-run result or
                    // the exception already in flight.
                    Directory.Delete(stagedDir, recursive: true);
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Validates the reference set of a staged .NET bundle the same way the build host will and returns the
    /// collected package references. Translates the platform's <see cref="VelbeTec.Platform.Application.Common.DomainException"/>
    /// for an unpinned/invalid reference into a friendly <see cref="CliError"/> (exit 1).
    /// </summary>
    public static IReadOnlyList<UserPackageReference> ValidateStagedPackageReferences(string stageDir)
    {
        var projectFiles = new Dictionary<string, string>(StringComparer.Ordinal);
        var paths = new List<string>();
        foreach (var file in Directory.EnumerateFiles(stageDir, "*", SearchOption.AllDirectories))
        {
            // Separators are normalised to '/' so ShouldExclude matches on Windows as well.
            var rel = Path.GetRelativePath(stageDir, file).Replace('\\', '/');
            if (ShouldExclude(rel)) continue;
            paths.Add(rel);
            // Only paths that IsDependencySourcePath accepts are read into memory. Every
            // non-excluded path still reaches the reserved-file check.
            if (CsprojPackageReferences.IsDependencySourcePath(rel))
                projectFiles[rel] = File.ReadAllText(file);
        }

        try
        {
            // Reserved build files are rejected BEFORE they could end up in an image unmodified.
            CsprojPackageReferences.EnsureNoImplicitBuildFiles(paths);
            return CsprojPackageReferences.Collect(projectFiles);
        }
        catch (VelbeTec.Platform.Application.Common.DomainException ex)
        {
            // The platform's code is carried through unchanged, with process exit code 1.
            throw new CliError(
                ex.Detail ?? ex.Title,
                null,
                "fix the project dependencies before deploying.",
                ex.Code,
                1,
                null);
        }
    }

    public static (long Bytes, int Files) ComputeBundleStats(string stageDir)
    {
        long bytes = 0;
        int files = 0;
        var full = Path.GetFullPath(stageDir);
        // A single-file source counts as one file of its own size, with no exclusion check.
        if (File.Exists(full))
        {
            return (new FileInfo(full).Length, 1);
        }
        foreach (var f in Directory.EnumerateFiles(full, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(full, f).Replace('\\', '/');
            if (ShouldExclude(rel)) continue;
            bytes += new FileInfo(f).Length;
            files++;
        }
        return (bytes, files);
    }

    /// <summary>Names of the bundled dependencies the deployer copied (the alias key of each).</summary>
    public static IReadOnlyList<string> ListVendoredProjectNames(string stageDir, string language)
    {
        if (language == "csharp")
        {
            var vendorDir = Path.Combine(stageDir, VendorDirName);
            if (!Directory.Exists(vendorDir)) return [];
            // Each directory name under the vendor directory is one project alias, sorted ignoring
            // case so output is stable.
            return Directory.GetDirectories(vendorDir)
                .Select(Path.GetFileName)
                .Where(static n => n is not null)
                .Select(static n => n!)
                .OrderBy(static n => n, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        // Non-.NET sources list the alias keys StageWithVendoredDeps wrote into build.json.
        var buildJsonPath = Path.Combine(stageDir, "_velbetec", "build.json");
        if (!File.Exists(buildJsonPath)) return [];
        try
        {
            var parsed = JsonNode.Parse(File.ReadAllText(buildJsonPath)) as JsonObject;
            var node = parsed?["node"] as JsonObject;
            var aliases = node?["aliases"] as JsonObject;
            if (aliases is null) return [];
            return aliases.Select(static kv => kv.Key).OrderBy(static n => n, StringComparer.OrdinalIgnoreCase).ToList();
        }
        catch
        {
            // An unreadable or malformed build.json reports no vendored names rather than failing
            // the dry run.
            return [];
        }
    }

    /// <summary>
    /// Builds a .tar.gz of the source directory (or single file) at <paramref name="outputPath"/>
    /// and returns its uncompressed byte count + file count. Paths are POSIX-style and relative to the
    /// source; obj/bin/.git etc. are excluded.
    /// </summary>
    public static async Task<(long Bytes, int Files)> BundleAsync(string source, string outputPath)
    {
        long bytes = 0;
        int files = 0;
        var fullSource = Path.GetFullPath(source);

        // CreateNew throws if the output file already exists, so an earlier tarball is never
        // overwritten or appended to.
        await using var fs = new FileStream(outputPath, FileMode.CreateNew, FileAccess.Write);
        await using var gz = new GZipStream(fs, CompressionLevel.Optimal, leaveOpen: false);
        // The three writers dispose in reverse order (tar, then gzip, then file), so the tar
        // end-of-archive records are written before the gzip footer and both are flushed before
        // the file closes.
        await using var tar = new TarWriter(gz, TarEntryFormat.Pax, leaveOpen: false);

        if (File.Exists(fullSource))
        {
            // A single file is stored under its bare name at the archive root.
            await tar.WriteEntryAsync(fullSource, Path.GetFileName(fullSource));
            bytes = new FileInfo(fullSource).Length;
            files = 1;
        }
        else
        {
            foreach (var file in Directory.EnumerateFiles(fullSource, "*", SearchOption.AllDirectories))
            {
                var rel = Path.GetRelativePath(fullSource, file).Replace('\\', '/');
                if (ShouldExclude(rel)) continue;
                await tar.WriteEntryAsync(file, rel);
                bytes += new FileInfo(file).Length;
                files++;
            }
        }

        return (bytes, files);
    }

    /// <summary>
    /// Stages the app for bundling: for a directory source it copies the tree (minus build outputs) into a
    /// temp dir and vendors any <c>file:</c> dependencies referenced by its <c>package.json</c> -- local
    /// <c>npm i file:./x</c> installs that exist only on the developer's machine -- into
    /// <c>_velbetec_vendor/&lt;alias&gt;/</c> inside the bundle, recording the alias
    /// <c>./_velbetec_vendor/&lt;alias&gt;</c>. It recurses into each vendored package so its own
    /// local deps bundle too. The COPIED <c>package.json</c> is never committed back into the app's source.
    /// For .NET sources the shared projects are vendored as well.
    /// <para>
    /// A single-file source is copied into the temp dir as it is. Returns the temp dir to bundle and the
    /// count of distinct vendored packages and projects.
    /// </para>
    /// </summary>
    public static (string Directory, int VendoredCount) StageWithVendoredDeps(string source, string language)
    {
        var full = Path.GetFullPath(source);
        // The N format gives 32 hex digits with no dashes, so every call stages into its own new
        // directory.
        var stageRoot = Path.Combine(Path.GetTempPath(), $"velbetec-stage-{Guid.NewGuid():N}");
        Directory.CreateDirectory(stageRoot);

        if (File.Exists(full))
        {
            File.Copy(full, Path.Combine(stageRoot, Path.GetFileName(full)));
            // A single-file source is never scanned for dependencies, so its vendored count is
            // always 0.
            return (stageRoot, 0);
        }

        CopyTreeFiltered(full, stageRoot);
        var aliases = new Dictionary<string, string>(StringComparer.Ordinal);
        VendorFileDeps(full, stageRoot, stageRoot, aliases, depth: 0);

        // The vendored dependencies were removed from the staged package.json; record their aliases
        // for the build host.
        if (aliases.Count > 0)
        {
            var overrides = new JsonObject();
            foreach (var (alias, specifier) in aliases) overrides[alias] = specifier;
            var doc = new JsonObject { ["node"] = new JsonObject { ["aliases"] = overrides } };
            Directory.CreateDirectory(Path.Combine(stageRoot, "_velbetec"));
            File.WriteAllText(
                Path.Combine(stageRoot, "_velbetec", "build.json"),
                doc.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));

            // A lockfile recorded local paths; remove it so it can't pin a stale resolution.
            var stagingLock = Path.Combine(stageRoot, "package-lock.json");
            // The lockfile is removed only when at least one dependency was vendored. Otherwise it
            // ships unchanged.
            if (File.Exists(stagingLock)) File.Delete(stagingLock);
        }

        // Shared projects ride along too. A .NET function may reference a project outside its source
        // tree; without this step the build passes locally and then fails under the platform's build,
        // because the referenced path resolves to a directory the bundle does not contain.
        var vendoredProjects = language == "csharp"
            ? VendorSharedProjects(sourceDir: full, stageDir: stageRoot)
            : 0;

        // The total sums node aliases and .NET projects. For a given language only one of them is
        // normally non-zero.
        return (stageRoot, aliases.Count + vendoredProjects);
    }

    /// <summary>
    /// Follows the source project's ProjectReference graph and copies every shared project it drags in
    /// into the staged bundle under <see cref="VendorDirName"/>, carrying its whole source directory.
    /// For .NET the platform compiles the function by itself, so a ProjectReference that points outside
    /// the source tree has to become portable: it is re-pointed at a fixed location inside the bundle.
    /// </summary>
    /// <remarks>
    /// The reference graph is walked breadth-first; the set of already staged projects is the cycle
    /// guard, so two projects that reference each other terminate instead of recursing and a project
    /// reached through two different paths is staged once.
    /// </remarks>
    public static int VendorSharedProjects(string sourceDir, string stageDir)
    {
        var sourceFull = Path.GetFullPath(sourceDir);
        var roots = Directory.EnumerateFiles(sourceFull, "*.csproj", SearchOption.TopDirectoryOnly)
            .Select(Path.GetFullPath).ToList();
        if (roots.Count == 0) return 0;

        var staged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var nameOwners = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // original project path -> path of its already-staged copy (inside the bundle if it was vendored)
        var stagedByOriginal = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var frontier = new Queue<(string ProjectPath, int Depth)>();
        foreach (var root in roots)
        {
            // A root project's staged copy sits at the top of the stage directory, because
            // CopyTreeFiltered keeps the source layout.
            stagedByOriginal[root] = Path.Combine(stageDir, Path.GetFileName(root));
            frontier.Enqueue((root, 0));
        }

        while (frontier.Count > 0)
        {
            var (projectPath, depth) = frontier.Dequeue();
            // Projects first reached at depth MaxVendorDepth + 1 are still copied, but their own
            // references are not followed.
            if (depth > MaxVendorDepth) continue;

            var projectDir = Path.GetDirectoryName(projectPath)!;
            foreach (var reference in ReadProjectItemIncludes(projectPath, "ProjectReference"))
            {
                // The SDK is skipped before resolving, so its path never needs to exist on disk.
                if (IsPlatformSdkProject(reference)) continue;

                var resolved = Path.GetFullPath(Path.Combine(projectDir, NormalizeSeparators(reference)));

                // IsInside excludes the source root itself. The mapping lets the rewrite point
                // staged vendored copies back at the in-tree project's place in the bundle.
                if (IsInside(sourceFull, resolved))
                {
                    // Already inside the source tree -- it is bundled anyway, so source text that points at it still resolves.
                    stagedByOriginal[resolved] = Path.Combine(stageDir, Path.GetRelativePath(sourceFull, resolved));
                    // Its own references are followed too, so shared projects it drags in are vendored.
                    if (File.Exists(resolved) && staged.Add(resolved)) frontier.Enqueue((resolved, depth + 1));
                    continue;
                }

                if (!File.Exists(resolved))
                {
                    throw new DeployStagingException(
                        $"ProjectReference '{reference}' in {Path.GetFileName(projectPath)} does not resolve to a file " +
                        $"(looked for {resolved}). A function's shared projects are copied into the deploy bundle, so every " +
                        "ProjectReference that points outside --src has to exist on disk.");
                }

                var containerDir = Path.GetDirectoryName(resolved)!;
                // This rejects only a project whose directory is a strict ancestor of the source.
                // A directory equal to the source was already handled as inside the tree.
                if (IsInside(containerDir, sourceFull))
                {
                    throw new DeployStagingException(
                        $"ProjectReference '{reference}' in {Path.GetFileName(projectPath)} lives in {containerDir}, which " +
                        $"contains --src. Vendoring it would copy the whole enclosing tree into the bundle. Move the shared types " +
                        "into a project of their own beside the function, not above it.");
                }

                // Keyed by full path, ignoring case. A project reached a second time, or through a
                // cycle, is skipped here, before the name check, so it cannot collide with itself.
                if (!staged.Add(resolved)) continue;

                var baseName = Path.GetFileNameWithoutExtension(resolved);
                if (nameOwners.TryGetValue(baseName, out var otherOwner))
                {
                    throw new DeployStagingException(
                        $"Two different shared projects are both named '{baseName}' ({otherOwner} and {resolved}). " +
                        $"They would collide at {VendorDirName}/{baseName} inside the bundle -- rename one of them.");
                }

                // The Program.cs check runs before anything is copied, so a rejected project
                // leaves no partial vendor directory behind.
                GuardVendorableProject(resolved, baseName);

                nameOwners[baseName] = resolved;
                var vendorDir = Path.Combine(stageDir, VendorDirName, baseName);
                Directory.CreateDirectory(vendorDir);
                // The whole directory that holds the csproj is copied, minus excluded paths, not
                // just the files the project compiles.
                CopyTreeFiltered(Path.GetDirectoryName(resolved)!, vendorDir);
                // The staged copy is what the rewrite below has to point the original at.
                stagedByOriginal[resolved] = Path.Combine(vendorDir, Path.GetFileName(resolved));

                frontier.Enqueue((resolved, depth + 1));
            }
        }

        RepointProjectReferencesAtStagedCopies(stagedByOriginal);

        // Counts only vendored projects. Root projects and in-tree references are not included.
        return nameOwners.Count;
    }

    /// <summary>
    /// Rewrites <c>Include</c> of every ProjectReference in the STAGED project copies, so a reference
    /// resolves to the staged copy of its target inside the bundle instead of to the original path
    /// outside it.
    /// </summary>
    private static void RepointProjectReferencesAtStagedCopies(
        IReadOnlyDictionary<string, string> stagedByOriginal)
    {
        foreach (var (original, staged) in stagedByOriginal)
        {
            // Entries whose staged file is absent are skipped, for example a reference inside the
            // tree that ShouldExclude kept out of the copy.
            if (!File.Exists(staged)) continue; // Only projects that were staged.
            var originalDir = Path.GetDirectoryName(original)!;
            var stagedDir = Path.GetDirectoryName(staged)!;

            // PreserveWhitespace: the csproj is hand-formatted and an unrelated reflow of it
            // would show up as a spurious diff on every deploy.
            var doc = System.Xml.Linq.XDocument.Load(staged, System.Xml.Linq.LoadOptions.PreserveWhitespace);
            var changed = false;
            foreach (var el in doc.Descendants().Where(static e => e.Name.LocalName == "ProjectReference"))
            {
                var include = el.Attribute("Include");
                if (include is null || string.IsNullOrWhiteSpace(include.Value)) continue;

                // Include values in a staged copy still hold the text written against the original
                // location, so they resolve against the original directory. For example,
                // /repo/Shared/Shared.csproj referencing ../Common/Common.csproj resolves to
                // /repo/Common/Common.csproj, whose staged copy is
                // stage/_velbetec_vendor/Common/Common.csproj, giving "../Common/Common.csproj"
                // relative to the staged Shared directory.
                var target = Path.GetFullPath(Path.Combine(originalDir, NormalizeSeparators(include.Value.Trim())));
                if (!stagedByOriginal.TryGetValue(target, out var targetStaged)) continue; // Not staged: left as it is.

                var newRelative = Path.GetRelativePath(stagedDir, targetStaged).Replace('\\', '/');
                // Unchanged references do not mark the document, so a file whose references all
                // match is never rewritten.
                if (newRelative.Equals(include.Value.Trim().Replace('\\', '/'), StringComparison.Ordinal)) continue;

                include.Value = newRelative;
                changed = true;
            }

            if (!changed) continue;
            // DisableFormatting keeps the whitespace that was loaded. ToString omits the XML
            // declaration, so it is written back by hand when one was present.
            var xml = doc.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
            File.WriteAllText(staged, doc.Declaration is null ? xml : doc.Declaration + Environment.NewLine + xml);
        }
    }

    /// <summary>
    /// A shared project becomes <c>_velbetec_vendor/&lt;Name&gt;/</c> next to Program.cs in the function's project. Two
    /// Program.cs files in one SDK project is a hard error for the whole project, so a dependency that
    /// carries one has to stop the deploy before it is staged -- the message names the file instead of
    /// leaving a reviewer to decode an SDK compile error.
    /// </summary>
    private static void GuardVendorableProject(string projectPath, string name)
    {
        var projectDir = Path.GetDirectoryName(projectPath)!;
        var offender = Directory.EnumerateFiles(projectDir, "Program.cs", SearchOption.AllDirectories)
            .FirstOrDefault(p => !ShouldExclude(Path.GetRelativePath(projectDir, p).Replace('\\', '/')));
        if (offender is not null)
        {
            throw new DeployStagingException(
                $"Shared project '{name}' contains {Path.GetRelativePath(projectDir, offender).Replace('\\', '/')}. " +
                "The platform generates the function's own Program.cs, so a second one gives the build two entry points. " +
                "Move the shared types into a library project that has none.");
        }
    }

    /// <summary>
    /// Text of every <c>Include</c> on every element named <paramref name="itemName"/> anywhere in the
    /// project file -- conditional item groups included, since a shared project is just as likely to be
    /// referenced from one of those. <c>Update</c> and <c>Remove</c> carry no path and are skipped.
    /// </summary>
    /// <exception cref="DeployStagingException">The project file is not well-formed XML.</exception>
    public static List<string> ReadProjectItemIncludes(string projectPath, string itemName)
    {
        var includes = new List<string>();
        System.Xml.Linq.XDocument doc;
        try
        {
            doc = System.Xml.Linq.XDocument.Load(projectPath);
        }
        catch (System.Xml.XmlException ex)
        {
            throw new DeployStagingException($"{Path.GetFileName(projectPath)} is not valid XML and cannot be read for shared projects: {ex.Message}");
        }

        foreach (var el in doc.Descendants().Where(e => e.Name.LocalName == itemName))
        {
            // Include is optional: items that use Update/Remove carry none.
            var value = (string?)el.Attribute("Include");
            if (!string.IsNullOrWhiteSpace(value)) includes.Add(value.Trim());
        }
        return includes;
    }

    /// <summary>
    /// <c>VelbeTec.Platform.Sdk</c> and its subprojects are never vendored: every function references the
    /// SDK, and copying it would bloat every bundle.
    /// </summary>
    public static bool IsPlatformSdkProject(string reference)
    {
        var file = Path.GetFileName(reference.Replace('\\', '/'));
        return file.StartsWith("VelbeTec.Platform.Sdk", StringComparison.OrdinalIgnoreCase)
            && file.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// MSBuild accepts both <c>\</c> and <c>/</c> as separators on every platform, but
    /// <see cref="Path.GetFullPath(string)"/> treats <c>\</c> as a literal character on Linux -- so a
    /// backslash reference would produce a path that can never exist there.
    /// </summary>
    private static string NormalizeSeparators(string path) =>
        path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

    /// <summary>True when <paramref name="candidate"/> lives beneath <paramref name="root"/>.</summary>
    private static bool IsInside(string root, string candidate)
    {
        // The trailing separator keeps sibling prefixes apart: root /a/src does not contain
        // /a/src2/x. A path equal to the root is not counted as inside it. The comparison ignores
        // case on every platform.
        var normalizedRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root)) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(candidate).StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Copies every non-excluded file under <paramref name="sourceDir"/> into <paramref name="destDir"/>.</summary>
    private static void CopyTreeFiltered(string sourceDir, string destDir)
    {
        foreach (var file in Directory.EnumerateFiles(sourceDir, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(sourceDir, file).Replace('\\', '/');
            if (ShouldExclude(rel)) continue;
            var dest = Path.Combine(destDir, rel.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            File.Copy(file, dest, overwrite: true);
        }
    }

    private static void VendorFileDeps(
        string originalPkgDir, string stagedPkgDir, string stageRoot,
        Dictionary<string, string> aliases, int depth)
    {
        // Both the depth cap and the alias check end the recursion when file: dependencies
        // reference each other.
        if (depth > MaxVendorDepth) return;
        var stagedPackageJson = Path.Combine(stagedPkgDir, "package.json");
        if (!File.Exists(stagedPackageJson)) return;

        JsonObject? pkg;
        try { pkg = JsonNode.Parse(File.ReadAllText(stagedPackageJson)) as JsonObject; }
        catch { return; }
        if (pkg is null) return;

        var changed = false;
        foreach (var section in new[] { "dependencies", "devDependencies", "optionalDependencies" })
        {
            if (pkg[section] is not JsonObject deps) continue;
            // The keys are snapshotted with ToList because entries are removed from deps inside
            // this loop.
            foreach (var name in deps.Select(kv => kv.Key).ToList())
            {
                var value = deps[name]?.GetValue<string>() ?? string.Empty;
                if (!value.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) continue;
                var relSpec = value.Substring("file:".Length).Trim();

                // Resolve against the ORIGINAL source dir: a relative path like `../Shared` points outside
                // the staged copy.
                var dependencyDir = Path.GetFullPath(Path.Combine(originalPkgDir, relSpec));
                if (!Directory.Exists(dependencyDir)) continue; // Not a local directory: left as it is.

                // One copy per package, even when several packages depend on it -- the first
                // specifier wins.
                if (!aliases.ContainsKey(name))
                {
                    // A scoped name such as "@scope/pkg" becomes the nested directory
                    // _velbetec_vendor/@scope/pkg.
                    var aliasRel = "_velbetec_vendor/" + name.Replace('\\', '/');
                    var aliasInBundle = Path.Combine(stageRoot, aliasRel.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(aliasInBundle);
                    CopyTreeFiltered(dependencyDir, aliasInBundle);

                    aliases[name] = "./" + aliasRel;
                    // Recursion resolves the dependency's own file: specifiers against its
                    // original directory, while it edits the staged copy's package.json.
                    VendorFileDeps(dependencyDir, aliasInBundle, stageRoot, aliases, depth + 1);
                }

                // The dependency leaves the staged package.json; it is recorded in the alias map instead.
                deps.Remove(name);
                changed = true;
            }
        }

        if (changed)
            File.WriteAllText(stagedPackageJson, pkg.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>True when the relative (forward-slash) path should be skipped from the bundle.</summary>
    public static bool ShouldExclude(string relPath)
    {
        // bin, obj and node_modules are excluded at any depth. .git, .vs, .idea and Properties are
        // excluded only at the top level.
        if (relPath.StartsWith("bin/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.Contains("/bin/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.StartsWith("obj/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.Contains("/obj/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.StartsWith(".git/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.StartsWith(".vs/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.StartsWith(".idea/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.StartsWith("Properties/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.StartsWith("node_modules/", StringComparison.OrdinalIgnoreCase)) return true;
        if (relPath.Contains("/node_modules/", StringComparison.OrdinalIgnoreCase)) return true;
        // This matches by file name at any depth, so .env, .env.local and .envrc are all left out.
        if (Path.GetFileName(relPath).StartsWith(".env", StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    /// <summary>Resolve the working language: explicit override wins, otherwise inspect the source path.</summary>
    public static string ResolveLanguage(string? explicitLang, string source)
    {
        if (!string.IsNullOrWhiteSpace(explicitLang))
        {
            // An explicit value is only trimmed and lower-cased, so callers compare against
            // lower-case names such as "csharp".
            return explicitLang.Trim().ToLowerInvariant();
        }

        string? resolved = null;
        if (File.Exists(source))
        {
            resolved = Path.GetExtension(source).ToLowerInvariant() switch
            {
                ".cs" => "csharp",
                ".js" or ".mjs" or ".cjs" => "node",
                ".py" => "python",
                ".go" => "go",
                _ => null,
            };
        }
        else if (Directory.Exists(source))
        {
            // The checks run in priority order: a csproj wins over package.json, which wins over
            // go.mod, which wins over the Python markers.
            if (Directory.EnumerateFiles(source, "*.csproj", SearchOption.TopDirectoryOnly).Any())
            {
                resolved = "csharp";
            }
            else if (File.Exists(Path.Combine(source, "package.json")))
            {
                resolved = "node";
            }
            else if (File.Exists(Path.Combine(source, "go.mod")))
            {
                resolved = "go";
            }
            else if (File.Exists(Path.Combine(source, "requirements.txt")) || File.Exists(Path.Combine(source, "main.py")))
            {
                resolved = "python";
            }
        }

        // An unrecognised extension, or a directory with none of the markers, falls back to
        // csharp.
        return resolved ?? "csharp";
    }

    private static readonly System.Text.Json.JsonDocumentOptions ManifestDocumentOptions = new()
    {
        CommentHandling = System.Text.Json.JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    /// <summary>
    /// Reads <c>platform.json</c> (the function's deploy manifest) from
    /// <paramref name="source"/>, or from its directory if <paramref name="source"/>
    /// is a file. Returns <c>(envJson, secretsJson, scalingJson, triggersJson)</c>
    /// where each element is the raw JSON of the field. All are <c>null</c> when the
    /// manifest is missing; otherwise a missing env or secrets becomes <c>{}</c> or
    /// <c>[]</c>, and a missing scaling or triggers stays <c>null</c>.
    /// </summary>
    public static (string? EnvJson, string? SecretsJson, string? ScalingJson, string? TriggersJson) ReadManifestBindings(string source)
    {
        var manifestDir = Directory.Exists(source)
            ? source
            : Path.GetDirectoryName(Path.GetFullPath(source)) ?? ".";
        var manifestPath = Path.Combine(manifestDir, "platform.json");
        if (!File.Exists(manifestPath)) return (null, null, null, null);

        var json = File.ReadAllText(manifestPath);

        // A manifest that cannot be parsed must stop the deploy here rather than deploy the function
        // without the operator's declared env.
        System.Text.Json.JsonDocument document;
        try
        {
            document = System.Text.Json.JsonDocument.Parse(json, ManifestDocumentOptions);
        }
        catch (System.Text.Json.JsonException ex)
        {
            throw new DeployStagingException(
                $"platform.json is not valid JSON ({manifestPath}): {ex.Message}. The manifest declares the " +
                "function's env, secrets, scaling and triggers, so a deploy cannot proceed without reading it.");
        }

        // JsonDocument rents pooled buffers, and the using block returns them on every exit path,
        // including the throws below.
        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                throw new DeployStagingException(
                    $"platform.json must be a JSON object ({manifestPath}); got {root.ValueKind}.");
            }

            string? envJson = ReadBinding(root, "env", System.Text.Json.JsonValueKind.Object, "an object of NAME/value pairs", manifestPath);
            // An absent or null env becomes an empty object, so callers always receive JSON for
            // env when the manifest exists.
            if (envJson is null) envJson = "{}";
            string? secretsJson = ReadBinding(root, "secrets", System.Text.Json.JsonValueKind.Array, "an array of secret names", manifestPath) ?? "[]";
            string? scalingJson = ReadBinding(root, "scaling", System.Text.Json.JsonValueKind.Object, "an object", manifestPath);
            string? triggersJson = ReadBinding(root, "triggers", System.Text.Json.JsonValueKind.Array, "an array", manifestPath);

            // Run the exact reader the platform extracts with so a manifest it would reject fails before
            // any bundle is uploaded rather than after a remote build.
            VelbeTec.Platform.Application.FunctionBuild.PlatformManifestReader.Parse(json);

            return (envJson, secretsJson, scalingJson, triggersJson);
        }
    }

    /// <summary>
    /// Extracts one field's raw JSON; <c>null</c> when the field is absent or null. A field that is
    /// present with the wrong JSON kind is an error rather than being silently dropped.
    /// </summary>
    private static string? ReadBinding(
        System.Text.Json.JsonElement root, string field, System.Text.Json.JsonValueKind expected, string expectedShape, string manifestPath)
    {
        if (!root.TryGetProperty(field, out var value)) return null;
        if (value.ValueKind == System.Text.Json.JsonValueKind.Null) return null;
        if (value.ValueKind != expected)
        {
            throw new DeployStagingException(
                $"platform.json '{field}' must be {expectedShape} ({manifestPath}); got {value.ValueKind}. " +
                "Deploying with it silently dropped would change what the function runs with.");
        }

        return value.GetRawText();
    }

    public static string FormatBytes(long bytes)
    {
        // For example, 1536 gives "1.5 KB" and 1048576 gives "1.0 MB".
        if (bytes < 1024L) return $"{bytes} B";
        if (bytes < 1024L * 1024L) return $"{bytes / 1024.0:F1} KB";
        return $"{bytes / 1024.0 / 1024.0:F1} MB";
    }
}

/// <summary>
/// Thrown when staging the deploy bundle or reading its manifest cannot complete. The message is meant
/// for the operator.
/// </summary>
public sealed class DeployStagingException : InvalidOperationException
{
    public DeployStagingException(string message)
        : base(message) { }
}
