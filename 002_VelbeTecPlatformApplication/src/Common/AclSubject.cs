namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// The authorship subject for acl-named audit and revision-history rows.
/// </summary>
public enum AclSubject
{
    /// <summary>
    /// Members take the implicit values 0 to 4 in this order, so insert new members last.
    /// </summary>
    Client,
    Server,
    Backend,
    Platform,
    Operator,
}
