using System;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// The authoritative store was unavailable for a durable state mutation; the owner must
/// re-establish rather than treat the outcome as a clean retry answer.
/// </summary>
public sealed class AuthorityBaseUnavailableException(string detail, Exception? inner = null)
    : Exception(detail, inner);
