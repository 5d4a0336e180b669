/*
 * Names the three world slot states as string constants.
 */
namespace VelbeTec.Platform.Domain.WorldMaps;

public static class WorldSlotStates
{
    public const string Serving = "serving";
    public const string Starting = "starting";
    public const string Vacant = "vacant";
}
