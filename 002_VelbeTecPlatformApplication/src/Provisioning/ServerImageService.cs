using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeTec.Platform.Application.AuditLog;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Projects;
using VelbeTec.Platform.Domain.Common;
using VelbeTec.Platform.Domain.Organization;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Manages a project's server-image tags: listing, push credentials, deletion and retention. Every
/// removal first checks pool and live-machine usage, so nothing still named by a pool, machine or
/// process is removed.
/// </summary>
public sealed class ServerImageService : IServerImageService
{
    /// <summary>The username the issued credential is usable with.</summary>
    public const string CredentialUsername = "oauth2accesstoken";

    public const string CredentialsIssuedAction = "server_images.credentials_issued";
    public const string TagDeletedAction = "server_images.tag_deleted";
    public const string TagRetiredAction = "server_images.tag_retired";
    public const string VersionPrunedAction = "server_images.version_pruned";

    private readonly IServerImageRegistry? _registry;
    private readonly IMachinePoolStore _pools;
    private readonly IPoolMachineStore _machines;
    private readonly IAuditEventStore? _audit;
    private readonly IProjectReader? _projects;
    private readonly ServerImagesOptions _options;
    private readonly Func<DateTime> _now;
    private readonly ILogger _logger;

    public ServerImageService(
        // Null when no registry is configured; the module is optional.
        IServerImageRegistry? registry,
        IMachinePoolStore pools,
        IPoolMachineStore machines,
        ServerImagesOptions? options = null,
        IAuditEventStore? auditEvents = null,
        IProjectReader? projectReader = null,
        Func<DateTime>? now = null,
        ILogger<ServerImageService>? logger = null)
    {
        _registry = registry;
        _pools = pools;
        _machines = machines;
        _options = options ?? new ServerImagesOptions();
        _audit = auditEvents;
        _projects = projectReader;
        _now = now ?? (() => DateTime.UtcNow);
        _logger = logger ?? NullLogger<ServerImageService>.Instance;
    }

    public async Task<ServerImageListDto> ListAsync(string projectId, CancellationToken ct)
    {
        // Throws when no registry is configured. Only the retention sweep treats a missing
        // registry as "nothing to do".
        var registry = Require();
        var repo = registry.RepositoryFor(projectId);
        var tags = await registry.ListTagsAsync(projectId, ct);
        // Keys are (executor slug, tag). A tag no pool or live machine names has no entry and is
        // shown with an empty list.
        var (references, _) = await UsageAsync(projectId, ct);

        var images = tags.GroupBy(t => t.Image, StringComparer.Ordinal)
            .OrderBy(g => g.Key, StringComparer.Ordinal)
            .Select(g =>
            {
                var imageTags = g.OrderByDescending(t => t.PushedAt)
                    .Select(t => new ServerImageTagDto(
                        t.Tag, t.Digest,
                        ServerImageArchitectures.Describe(t.Architectures, _options.RequiredArchitecture),
                        t.SizeBytes, t.PushedAt,
                        references.GetValueOrDefault((g.Key, t.Tag), Array.Empty<string>())))
                    .ToList();
                // The count and the cap are returned together so the console can show how close an
                // image is to retention.
                return new ServerImageDto(g.Key, imageTags, imageTags.Count, _options.MaxTagsPerImage);
            })
            .ToList();

        return new ServerImageListDto(repo.Registry, repo.Repository, images,
            new ServerImageRetentionDto(_options.MaxTagsPerImage, _options.RetentionRule));
    }

    public async Task<ServerImageCredentialsDto> IssueCredentialsAsync(
        string projectId, OperatorRef actor, CancellationToken ct)
    {
        var registry = Require();
        // Provisioning first: `docker push` does not create a repository that is missing.
        await registry.EnsureRepositoryAsync(projectId, ct);
        // The repository is provisioned before the credential is issued, so the first push with it
        // has somewhere to land.
        var credential = await registry.IssueCredentialAsync(projectId, ct);

        await AuditAsync(projectId, CredentialsIssuedAction, credential.Repository,
            new { credential.Registry, credential.Repository, credential.ExpiresAt }, actor, ct);

        // The executor slug is the one thing the operator must supply — it names the image.
        return new ServerImageCredentialsDto(
            credential.Registry, credential.Repository, credential.Username, credential.Secret,
            credential.ExpiresAt,
            $"docker login -u {credential.Username} --password-stdin {credential.Registry}",
            $"docker tag my-server:latest {credential.Registry}/{credential.Repository}/<executor_slug>:<tag>"
                + $" && docker push {credential.Registry}/{credential.Repository}/<executor_slug>:<tag>");
    }

    public async Task DeleteTagAsync(string projectId, string image, string tag,
        OperatorRef actor, CancellationToken ct)
    {
        var registry = Require();
        var (references, pinned) = await UsageAsync(projectId, ct);

        // A pool's image_version / image_digest and a live machine's image are hard references:
        // removing the tag would strand that pool or machine. Refuse rather than silently accept the change.
        if (references.TryGetValue((image, tag), out var envs) && envs.Count > 0)
        {
            throw DomainException.ImageVersionInUse(image, tag, envs);
        }

        // Usage is checked before the tag lookup, so a tag that is in use is refused even if the
        // listing would also find it.
        var tags = await registry.ListTagsAsync(projectId, ct);
        var target = tags.FirstOrDefault(t => t.Image == image && t.Tag == tag)
            ?? throw DomainException.NotFound($"Tag '{tag}' of image '{image}'");

        // Removing the last tag that points at a build orphans its storage, so the build goes with
        // the tag when no other tag keeps it alive and no pool still runs it by digest.
        var deleteVersion = !tags.Any(t => t.Image == image && t.Digest == target.Digest && t.Tag != tag)
            && !pinned.Contains(PinKey(image, target.Digest));

        // Example: tags v1 and latest both name digest D. Deleting v1 removes only that tag.
        // Deleting latest afterwards removes D as well, unless a pool or live machine pins D.
        var removed = deleteVersion
            ? await registry.DeleteVersionAsync(projectId, image, target.Digest, ct)
            : await registry.DeleteTagAsync(projectId, image, tag, ct);
        // A false result from the registry is reported like a missing tag, so a concurrent delete
        // surfaces as NotFound.
        if (!removed)
        {
            throw DomainException.NotFound($"Tag '{tag}' of image '{image}'");
        }

        // The audit runs only after the registry call succeeded. The detail records whether the
        // whole build went.
        await AuditAsync(projectId, TagDeletedAction, $"{image}:{tag}",
            new { image, tag, target.Digest, deleteVersion }, actor, ct);
    }

    public async Task<int> RunRetentionAsync(CancellationToken ct)
    {
        // No registry configured → nothing is stored, so there is nothing to retain.
        if (_registry is null)
        {
            return 0;
        }

        var removed = 0;
        foreach (var projectId in await _registry.ListProjectsAsync(ct))
        {
            // Cancellation is checked between projects. Unlike other failures, it is not swallowed
            // below.
            ct.ThrowIfCancellationRequested();
            try
            {
                removed += await RetainAsync(projectId, ct);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // One project's registry is not worth another project's retention pass.
                _logger.LogWarning(e, "server image retention failed for project {ProjectId}", projectId);
            }
        }
        return removed;
    }

    private async Task<int> RetainAsync(string projectId, CancellationToken ct)
    {
        // Only reached from RunRetentionAsync, after its null check.
        var registry = _registry!;
        var tags = await registry.ListTagsAsync(projectId, ct);
        var (references, pinned) = await UsageAsync(projectId, ct);

        // Keep at most MaxTagsPerImage tags per image, newest first, but never remove a referenced
        // tag — the pool keeps pointing at something that exists instead of being silently broken.
        var removed = 0;
        foreach (var image in tags.GroupBy(t => t.Image, StringComparer.Ordinal))
        {
            // Example: with a cap of 20 and 25 tags, the 5 oldest are candidates and referenced
            // ones among them stay. Referenced tags among the newest 20 still take up slots, so an
            // image can stay above the cap.
            var removable = image
                .OrderByDescending(t => t.PushedAt)
                .Skip(_options.MaxTagsPerImage)
                .Where(t => !references.ContainsKey((t.Image, t.Tag)))
                .ToList();

            // Removing a tag does not free the storage behind it while another tag still names the
            // same build, so every build that loses its last tag is deleted as a whole.
            var evicted = removable.Select(t => t.Tag).ToHashSet(StringComparer.Ordinal);
            // Candidates are grouped by build, so a build shared by several evicted tags is
            // deleted once.
            foreach (var build in removable.GroupBy(t => t.Digest, StringComparer.Ordinal))
            {
                var deleteVersion = image
                    .Where(t => t.Digest == build.Key)
                    .All(t => evicted.Contains(t.Tag))
                    // A pool that still names this build by digest would come up unable to pull it,
                    // so the build stays until that pool is re-pinned onto another one.
                    && !pinned.Contains(PinKey(image.Key, build.Key));

                // When the build delete fails, none of its tags are counted or audited, and the
                // next sweep sees them again.
                if (deleteVersion
                    && !await registry.DeleteVersionAsync(projectId, image.Key, build.Key, ct))
                {
                    continue;
                }

                // After a build delete, each of its evicted tags counts as removed without a
                // separate tag delete.
                foreach (var tag in build)
                {
                    if (!deleteVersion && !await registry.DeleteTagAsync(projectId, tag.Image, tag.Tag, ct))
                    {
                        continue;
                    }

                    removed++;
                    await AuditAsync(projectId, TagRetiredAction, $"{tag.Image}:{tag.Tag}",
                        new { tag.Image, tag.Tag, tag.Digest, tag.PushedAt, cap = _options.MaxTagsPerImage,
                              deleteVersion },
                        actor: null, ct);
                }
            }
        }

        // After the cap pass: untagged builds are pruned only after the grace, which keeps a push
        // in flight from being taken apart.
        try
        {
            // Example: at 12:00 with a one-hour grace, only untagged builds uploaded before 11:00
            // qualify. Pinned builds are passed so the registry can keep them.
            foreach (var pruned in await registry.PruneUntaggedAsync(
                projectId, _now() - _options.UntaggedGrace, pinned, ct))
            {
                await AuditAsync(projectId, VersionPrunedAction, $"{pruned.Image}@{pruned.Digest}",
                    new { pruned.Image, pruned.Digest, pruned.UploadedAt }, actor: null, ct);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The cap pass already ran; a failed prune must not withhold its result, and the next
            // sweep tries again.
            _logger.LogWarning(e,
                "server image retention could not prune untagged versions for project {ProjectId}",
                projectId);
        }

        // Counts retired tags only. Pruned untagged builds are audited but not counted.
        return removed;
    }

    /// <summary>
    /// What pools reference, computed over all of the project's pools: for each image and tag some
    /// pool or live machine names, the environments naming it; and the exact builds the platform
    /// must not remove because a pool or live machine names them by digest.
    ///
    /// <para>
    /// A <i>disabled</i> pool counts: re-enabling it should bring back a server that can run, not one
    /// that lost its image to a cleanup that happened while it was off.
    /// </para>
    /// </summary>
    private async Task<(Dictionary<(string Image, string Tag), IReadOnlyList<string>> References,
        IReadOnlySet<string> Pinned)> UsageAsync(string projectId, CancellationToken ct)
    {
        var result = new Dictionary<(string Image, string Tag), HashSet<string>>();
        var pinned = new HashSet<string>(StringComparer.Ordinal);
        var pools = await _pools.ListAllAsync(ct);
        // All pools are loaded and filtered here by project with an ordinal match.
        foreach (var pool in pools.Where(p => string.Equals(p.ProjectId, projectId, StringComparison.Ordinal)))
        {
            // The pool's executor slug is used as the image name, matching the push command's path
            // segment.
            Add(result, pool.ExecutorSlug, pool.ImageVersion, pool.Env);
            // Pools without a digest pin nothing. Pin skips null or empty digests.
            Pin(pinned, pool.ExecutorSlug, pool.ImageDigest);

            // A live machine may run a different version than the pool names — that build is every
            // bit as in use as the one the pool asks for.
            foreach (var machine in await _machines.ListForPoolAsync(pool.Id, ct))
            {
                // Machines that are not live hold no reference, so their builds become eligible
                // for retention.
                if (!MachineStates.IsLive(machine.State))
                {
                    continue;
                }

                Add(result, pool.ExecutorSlug, machine.ImageVersion, pool.Env);
                Pin(pinned, pool.ExecutorSlug, machine.ImageDigest);

                // Each running process can name yet another version, and it is protected like the
                // machine's own.
                foreach (var process in machine.Processes)
                {
                    Add(result, pool.ExecutorSlug, process.ImageVersion, pool.Env);
                    Pin(pinned, pool.ExecutorSlug, process.ImageDigest);
                }
            }
        }

        // Environment names are sorted ordinally, so the same usage always lists in the same
        // order.
        return (result.ToDictionary(kv => kv.Key,
                    kv => (IReadOnlyList<string>)kv.Value.OrderBy(e => e, StringComparer.Ordinal).ToList()),
                pinned);
    }

    private static void Pin(HashSet<string> pinned, string image, string? digest)
    {
        if (!string.IsNullOrEmpty(digest))
        {
            pinned.Add(PinKey(image, digest));
        }
    }

    /// <summary>
    /// Example: ("arena", "sha256:ab") gives "arena@sha256:ab". Keys are compared ordinally.
    /// </summary>
    private static string PinKey(string image, string digest) => image + "@" + digest;

    private static void Add(Dictionary<(string Image, string Tag), HashSet<string>> map,
        string image, string tag, string env)
    {
        if (!map.TryGetValue((image, tag), out var envs))
        {
            map[(image, tag)] = envs = new HashSet<string>(StringComparer.Ordinal);
        }
        envs.Add(env);
    }

    /// <summary>
    /// Operator-facing calls fail when no registry is configured, instead of returning empty
    /// results.
    /// </summary>
    private IServerImageRegistry Require()
        => _registry ?? throw DomainException.ImageRegistryNotConfigured();

    /// <summary>
    /// Best-effort audit: the registry call is the primary effect, and a pushed or deleted tag is
    /// not worth rolling back because an audit row could not be written.
    /// </summary>
    private async Task AuditAsync(string projectId, string action, string target, object detail,
        OperatorRef? actor, CancellationToken ct)
    {
        // No store registered — there is nothing to record into, and that must not fail the
        // operation it describes.
        if (_audit is null)
        {
            return;
        }

        // A missing project reader or unknown project records "org_unknown". A null actor means
        // the retention sweep, recorded as the system user.
        await _audit.AddAsync(new AuditEvent
        {
            Id = Ids.New("audit"),
            OrgId = _projects?.FindOrgId(projectId) ?? "org_unknown",
            UserId = actor?.Id ?? "usr_system",
            UserName = actor?.Name ?? "System",
            Action = action,
            Target = target,
            Detail = JsonSerializer.Serialize(detail),
            At = _now(),
            Context = new AuditContext { ProjectId = projectId, Module = "server_images" },
        }, ct);
    }
}
