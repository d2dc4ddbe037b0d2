/*
 * At startup, finds the loaded BoatAdditions plugin and, for version 1.4.2 or lower, locates two
 * hook methods in its PieceManager.PiecePrefabManager type. It confirms that both are attached to
 * PieceTable.UpdateAvailable, removes them through Harmony, then reads the patch info again to
 * verify they are gone. If BoatAdditions is absent or newer, it logs and changes nothing. A
 * missing type, method or hook throws instead, so a mismatch is never silently ignored.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace BrisaRex.Valheim.BoatAdditionsCompat
{
    /// <summary>
    /// Removes the obsolete PieceTable availability hooks that BoatAdditions 1.4.2
    /// and earlier install. Only the Harmony patches of the currently loaded
    /// BoatAdditions assembly are changed.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(BoatAdditionsGuid, BepInDependency.DependencyFlags.HardDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "net.brisarex.valheim.boatadditionscompat";
        public const string PluginName = "IXNOTRO BoatAdditions Valheim 1.0 Compatibility";
        public const string PluginVersion = "1.0.0";
        private const string BoatAdditionsGuid = "blacks7ar.BoatAdditions";

        private void Awake()
        {
            // The plugin entry is still checked despite the hard dependency; if it is absent, the
            // error is logged and no patches are touched.
            if (!Chainloader.PluginInfos.TryGetValue(BoatAdditionsGuid, out PluginInfo? boatAdditions))
            {
                Logger.LogError("BoatAdditions is not loaded. Compatibility patch cannot be applied.");
                return;
            }

            Version version = boatAdditions.Metadata.Version;
            // 1.4.2 itself proceeds; 1.4.3 or 1.5.0 compares greater and is skipped.
            if (version > new Version(1, 4, 2))
            {
                Logger.LogInfo($"BoatAdditions {version} is newer than the compatibility target. No patch applied.");
                return;
            }

            // The search covers only the assembly of the running BoatAdditions instance;
            // throwOnError false yields null, which becomes a TypeLoadException here.
            Type? pieceManager = boatAdditions.Instance.GetType().Assembly
                .GetType("PieceManager.PiecePrefabManager", throwOnError: false);
            if (pieceManager == null)
            {
                throw new TypeLoadException("BoatAdditions PieceManager.PiecePrefabManager was not found.");
            }

            MethodInfo stalePrefix = AccessTools.Method(pieceManager, "UpdateAvailable_Prefix")
                ?? throw new MissingMethodException("BoatAdditions UpdateAvailable_Prefix was not found.");
            MethodInfo stalePostfix = AccessTools.Method(pieceManager, "UpdateAvailable_Postfix")
                ?? throw new MissingMethodException("BoatAdditions UpdateAvailable_Postfix was not found.");
            // DeclaredMethod matches only a method declared on PieceTable itself, not an inherited
            // one.
            MethodInfo update = AccessTools.DeclaredMethod(typeof(PieceTable), nameof(PieceTable.UpdateAvailable))
                ?? throw new MissingMethodException("PieceTable.UpdateAvailable was not found.");
            // Null means UpdateAvailable has never been patched, so the stale hooks cannot be
            // present.
            Patches patches = Harmony.GetPatchInfo(update)
                ?? throw new InvalidOperationException("PieceTable.UpdateAvailable has no Harmony patch info.");

            // Patches are matched by MethodInfo equality, and both must be found before anything
            // is unpatched, so a half-present state aborts unchanged.
            bool foundPrefix = patches.Prefixes.Any(p => p.PatchMethod == stalePrefix);
            bool foundPostfix = patches.Postfixes.Any(p => p.PatchMethod == stalePostfix);
            if (!foundPrefix || !foundPostfix)
            {
                throw new InvalidOperationException(
                    $"Expected BoatAdditions stale hooks were not both present. prefix={foundPrefix}, postfix={foundPostfix}");
            }

            // Unpatch is given the exact patch method, so it removes that hook even though it was
            // installed under BoatAdditions' Harmony id.
            var harmony = new Harmony(PluginGuid);
            harmony.Unpatch(update, stalePrefix);
            harmony.Unpatch(update, stalePostfix);

            // Patch info is read again to confirm that neither hook survived the removal.
            patches = Harmony.GetPatchInfo(update)
                ?? throw new InvalidOperationException("PieceTable.UpdateAvailable patch info disappeared after compatibility patch.");
            if (patches.Prefixes.Any(p => p.PatchMethod == stalePrefix) ||
                patches.Postfixes.Any(p => p.PatchMethod == stalePostfix))
            {
                throw new InvalidOperationException("BoatAdditions stale PieceTable hooks are still active after unpatch.");
            }

            Logger.LogInfo(
                $"BoatAdditions {version} Valheim 1.0 compatibility active. Removed obsolete PieceTable availability hooks.");
        }
    }
}
