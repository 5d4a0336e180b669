/*
 * String constants naming the two OAuth completion modes: client and platform.
 */
namespace VelbeTec.Platform.Application.Players;

public static class PlayerOAuthCompletion
{
    public const string Client = "client";
    public const string Platform = "platform";
}
