namespace VelbeTec.Platform.Application.StateAuthority
{
    /// <summary>
    /// From throws this carrying the full list Validate produced.
    /// </summary>
    public sealed class StateAuthorityConfigurationException : InvalidOperationException
    {
        public IReadOnlyList<string> Errors { get; }
    }
}
