namespace VelbeTec.Platform.Application.Storefronts
{
    /// <summary>
    /// One selectable entry of the console recipient audience picker (Block 104-D). The
    /// closed, boring-stable AUDIENCE key lives in <see cref="Id"/>; <see cref="Label"/> is
    /// operator-only copy. This is the LITERAL applicant-facing name of the shape: an AUDIENCE,
    /// never a chain of command or a role scope.
    /// </summary>
    public sealed record AudiencePresetDto(string Id, string Label);
}
