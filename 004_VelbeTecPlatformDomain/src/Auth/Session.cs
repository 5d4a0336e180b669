namespace VelbeTec.Platform.Domain.Auth;

using VelbeTec.Platform.Domain.Common;

/// <summary>An operator's sign-in session; active while neither revoked nor expired.</summary>
public class Session : Entity
{
}

/// <summary>A refresh token of a session, stored by hash; rotation revokes it and issues a successor in the same family.</summary>
public class RefreshToken : Entity
{
}

/// <summary>A user's link to an external identity provider.</summary>
public class UserProvider : Entity
{
}
