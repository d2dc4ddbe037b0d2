/*
 * Checks the compat plug-in against the two BoatAdditions hooks on PieceTable.UpdateAvailable.
 * Each test starts from empty Harmony and chainloader state, loads the BoatAdditions stub so that
 * its Awake patches the method, and may register it at a version. It then runs the plug-in's Awake
 * and counts the hooks left, grouped by Harmony owner.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Xunit;

namespace BrisaRex.Valheim.BoatAdditionsCompat.Tests
{
    // One class, as Harmony's patch state is global: its tests never run at once.
    public sealed class PluginTests
    {
        /// <summary>
        /// The BoatAdditions stub also uses this GUID as its Harmony id, so it names the owner of
        /// its hooks.
        /// </summary>
        private const string BoatAdditionsGuid = "blacks7ar.BoatAdditions";
        private static readonly MethodInfo Update =
            AccessTools.DeclaredMethod(typeof(PieceTable), nameof(PieceTable.UpdateAvailable));

        /// <summary>
        /// xUnit builds a fresh instance for each test, so this runs before every one. UnpatchAll
        /// with no id strips the patches of every owner, not only those under "tests".
        /// </summary>
        public PluginTests()
        {
            new Harmony("tests").UnpatchAll();
            Chainloader.PluginInfos.Clear();
        }

        [Fact]
        public void RemovesBothStaleHooksAndLeavesOthers()
        {
            // Another mod's hooks of the same names stay.
            new Harmony("other").Patch(Update,
                new HarmonyMethod(typeof(PieceManager.PiecePrefabManager), "UpdateAvailable_Prefix"),
                new HarmonyMethod(typeof(PieceManager.PiecePrefabManager), "UpdateAvailable_Postfix"));
            Register(LoadedBoatAdditions(), "1.4.2");
            Awake(new Plugin());
            Assert.Equal(0, HooksOf(BoatAdditionsGuid));
            Assert.Equal(2, HooksOf("other"));
        }

        [Theory]
        [InlineData("1.4.3")]
        [InlineData(null)]
        public void LeavesHooksOfNewerOrMissingBoatAdditions(string? version)
        {
            BaseUnityPlugin boatAdditions = LoadedBoatAdditions();
            // With null, the hooks stay patched but the plug-in finds no BoatAdditions entry in
            // PluginInfos.
            if (version != null)
            {
                Register(boatAdditions, version);
            }

            Awake(new Plugin());
            Assert.Equal(2, HooksOf(BoatAdditionsGuid));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ThrowsAndRemovesNothingWithoutBothHooks(bool prefixPatched)
        {
            var boatAdditions = new BoatAdditions.Plugin();
            if (prefixPatched)
            {
                Awake(boatAdditions);
                // Unpatching by owner removes only the BoatAdditions postfix, so one prefix
                // remains. With false, BoatAdditions never patched anything, so the count is 0.
                new Harmony("tests").Unpatch(Update, HarmonyPatchType.Postfix, BoatAdditionsGuid);
            }

            Register(boatAdditions, "1.4.2");
            Assert.Throws<InvalidOperationException>(() => Awake(new Plugin()));
            // Whatever hooks existed before the throw must still be there afterwards.
            Assert.Equal(prefixPatched ? 1 : 0, HooksOf(BoatAdditionsGuid));
        }

        private static BaseUnityPlugin LoadedBoatAdditions()
        {
            var boatAdditions = new BoatAdditions.Plugin();
            Awake(boatAdditions);
            return boatAdditions;
        }

        private static void Register(BaseUnityPlugin boatAdditions, string version) =>
            Chainloader.PluginInfos[BoatAdditionsGuid] =
                new PluginInfo(new BepInPlugin(BoatAdditionsGuid, "BoatAdditions", version), boatAdditions);

        /// <summary>
        /// Awake is private, which AccessTools finds. DoNotWrapExceptions lets Assert.Throws see
        /// the InvalidOperationException itself rather than a TargetInvocationException.
        /// </summary>
        private static void Awake(BaseUnityPlugin plugin) =>
            AccessTools.Method(plugin.GetType(), "Awake").Invoke(plugin, BindingFlags.DoNotWrapExceptions, null, null, null);

        /// <summary>
        /// GetPatchInfo gives null for a method that was never patched, so that case counts as 0.
        /// </summary>
        private static int HooksOf(string owner) => Harmony.GetPatchInfo(Update) is { } patches
            ? patches.Prefixes.Concat(patches.Postfixes).Count(p => p.owner == owner)
            : 0;
    }
}

namespace PieceManager
{
    /// <summary>
    /// This class has the same full name and method names as the BoatAdditions hooks, so the hooks
    /// patched under "other" differ from them only in owner.
    /// </summary>
    internal static class PiecePrefabManager
    {
        private static void UpdateAvailable_Prefix() { }
        private static void UpdateAvailable_Postfix() { }
    }
}
