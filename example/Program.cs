// Does the part of the host (BepInEx in the game): loads BoatAdditions at the version given, if
// one is, then the plug-in, calling each Awake as Unity would.
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BrisaRex.Valheim.BoatAdditionsCompat;
using HarmonyLib;

if (args.Length > 0)
{
    var boatAdditions = new BoatAdditions.Plugin();
    Awake(boatAdditions);
    Chainloader.PluginInfos["blacks7ar.BoatAdditions"] =
        new PluginInfo(new BepInPlugin("blacks7ar.BoatAdditions", "BoatAdditions", args[0]), boatAdditions);
}

Awake(new Plugin());

static void Awake(BaseUnityPlugin plugin) =>
    AccessTools.Method(plugin.GetType(), "Awake").Invoke(plugin, BindingFlags.DoNotWrapExceptions, null, null, null);
