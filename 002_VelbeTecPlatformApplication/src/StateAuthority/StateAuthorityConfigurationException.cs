/*
 * Reports a rejected state-authority configuration, carrying every problem found rather than only
 * the first.
 */
namespace VelbeTec.Platform.Application.StateAuthority
{
    public sealed class StateAuthorityConfigurationException : InvalidOperationException
    {
        /// <summary>
        /// The message joins all errors with "; ", so errors "a" and "b" read "...configuration: a;
        /// b", while Errors keeps them as separate entries.
        /// </summary>
        public StateAuthorityConfigurationException(IReadOnlyList<string> errors)
            : base("Invalid state-authority configuration: " + string.Join("; ", errors))
        {
            Errors = errors;
        }

        public IReadOnlyList<string> Errors { get; }
    }
}
