namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Server-image management settings; the defaults apply when the section is absent from configuration.
/// </summary>
public sealed class ServerImagesOptions
{
    /// <summary>
    /// Name of the configuration section these options bind from.
    /// </summary>
    public const string Section = "ServerImages";

    /// <summary>
    /// The architecture a tag's build is expected to have — amd64. A tag whose build is of another
    /// architecture is flagged.
    /// </summary>
    public const string DefaultRequiredArchitecture = "amd64";

    /// <summary>Repository the launcher image lives in; null when none is set.</summary>
    public string? LauncherRepository { get; set; }

    /// <summary>How many tags per image retention keeps.</summary>
    public int MaxTagsPerImage { get; set; } = 20;

    /// <summary>
    /// Passed to ServerImageArchitectures.Describe with each tag's architectures when images are
    /// listed.
    /// </summary>
    public string RequiredArchitecture { get; set; } = DefaultRequiredArchitecture;

    /// <summary>How long an issued password stays valid at the registry.</summary>
    public TimeSpan CredentialLifetime { get; set; } = TimeSpan.FromHours(1);

    public TimeSpan RetentionInterval { get; set; } = TimeSpan.FromMinutes(10);

    /// <summary>
    /// How long after its upload an untagged version is kept before retention prunes it — longer
    /// than a push takes, so a push in flight is not taken apart.
    /// </summary>
    public TimeSpan UntaggedGrace { get; set; } = TimeSpan.FromHours(1);

    /// <summary>Prefix of a project's repository name.</summary>
    public string RepositoryPrefix { get; set; } = "psv-";

    /// <summary>What the console shows as the retention rule.</summary>
    public string RetentionRule =>
        $"When an image holds more than {MaxTagsPerImage} tags, the oldest tags beyond that number are "
        + "removed on the platform's next sweep — except a tag that a pool of this project names as its "
        + "image_version, or that a live machine holds or a running server process runs. Those are kept "
        + "regardless of age, so a version can always be restored by setting it again. "
        + "A removed tag's build is deleted from storage with it, unless another tag that is kept still "
        + "names the same build; "
        + "a build no tag names any more is deleted on the same sweep once it was uploaded more than "
        + $"{(int)UntaggedGrace.TotalMinutes} minutes ago.";
}
