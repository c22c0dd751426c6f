/*
 * Builds dotted identifier strings for store products and game-service entries. All of them hang
 * off one root, which differs between debug and release builds.
 */
using UnityEngine;

public static class NamespaceInfo
{
    public static string AppNamespace
    {
        get 
        {
            if ( Debug.isDebugBuild )
                return "br.com.examplestudio.dodgethisdev";
            else
                return "com.examplepublisher.dodgethistm";
        }
    }

    public static string IAPNamespace { get { return Wrap(AppNamespace, "iap"); } }
    /// <summary>
    /// Nested wraps stack segments, so this yields the root, then gamecenter, then achievement,
    /// each joined by a dot.
    /// </summary>
    public static string AchievementNamespace { get{ return Wrap(GameCenterNamespace, "achievement"); } }
    public static string GameCenterNamespace { get{ return Wrap(AppNamespace, "gamecenter"); } }
    public static string LeadeboardNamespace { get{ return Wrap(GameCenterNamespace, "leaderboard"); } }
    public static string AdHocNamespace { get{ return Wrap(AppNamespace, "adhoc"); } }
    public static string AdhocGameCenter { get{ return Wrap(AdHocNamespace, "gamecenter"); } }

    public static string Wrap(string baseNamespace, string obj)
    {
        return baseNamespace + "." + obj;
    }
}
