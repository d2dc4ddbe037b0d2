// Stand-in for the BoatAdditions mod: its Awake puts its two hooks on PieceTable.UpdateAvailable,
// as the mod does in the game.
using BepInEx;
using HarmonyLib;

namespace BoatAdditions
{
    [BepInPlugin("blacks7ar.BoatAdditions", "BoatAdditions", "1.4.2")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            new Harmony("blacks7ar.BoatAdditions").Patch(
                AccessTools.DeclaredMethod(typeof(PieceTable), nameof(PieceTable.UpdateAvailable)),
                new HarmonyMethod(typeof(PieceManager.PiecePrefabManager), "UpdateAvailable_Prefix"),
                new HarmonyMethod(typeof(PieceManager.PiecePrefabManager), "UpdateAvailable_Postfix"));
        }
    }
}

namespace PieceManager
{
    internal static class PiecePrefabManager
    {
        private static void UpdateAvailable_Prefix() { }
        private static void UpdateAvailable_Postfix() { }
    }
}
