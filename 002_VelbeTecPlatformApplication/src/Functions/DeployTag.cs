using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// Validates a caller-supplied deploy tag (the per-deploy suffix the deployer appends to a managed service name): it becomes a literal DNS-1035 label on both planes, so anything over the cap fails at kube admission and leaves the deploy wedged.
/// The shape rule lives in <see cref="DeployTagRules"/>, shared so the advertised rule is the enforced one.
/// </summary>
public static class DeployTag
{
    /// <summary>Reject a malformed or over-long tag, checked against the worst-case platform service name.</summary>
    public static void Validate(string tag)
    {
        // Check returns null when the tag is acceptable. Any text is the reason, which Reject puts
        // behind the quoted tag.
        var error = DeployTagRules.Check(tag);
        if (error is not null) { throw Reject(tag, error); }
    }

    /// <summary>Reject a tag whose <c>{service}-{tag}</c> would exceed the DNS-1035 cap, naming the budget (cap minus the service's length).</summary>
    public static void ValidateForService(string tag, string serviceName)
    {
        // The budget comes from this service's actual name length, so it can exceed the 22-char
        // worst case that Validate applies.
        var error = DeployTagRules.CheckForService(tag, serviceName);
        if (error is not null) { throw Reject(tag, error); }
    }

    /// <summary>
    /// This produces messages such as "Deploy tag 'x' is too short (1 chars; need at least 3)."
    /// </summary>
    private static DomainException Reject(string tag, string error) => DomainException.BadRequest($"Deploy tag '{tag}' {error}");
}
