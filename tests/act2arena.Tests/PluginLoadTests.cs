/*
 * Tests that loading the plugin applies its Harmony patches and binds its keep-modded-cards config
 * entry. The entry defaults to false, and a value written to the plugin's config file before a
 * reload overrides that default.
 */
using System.IO;
using System.Linq;
using act2arena;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class PluginLoadTests
{
    [Fact]
    public void LoadingThePluginPatchesEveryTargetAndBindsTheConfigDefault()
    {
        Game.LoadPlugin();
        // Every HarmonyPatch attribute in the plugin assembly is resolved to its target method;
        // all 46 must carry the plugin's Harmony id as an owner.
        var targets = typeof(Plugin).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Cast<HarmonyPatch>())
            .Select(p => AccessTools.Method(p.info.declaringType, p.info.methodName)).ToList();
        Assert.Equal(46, targets.Count);
        Assert.All(targets, m => Assert.Contains("talmerel.inscryption.act2arena", Harmony.GetPatchInfo(m).Owners));
        Assert.False(Plugin.keepmoded.Value);
    }

    [Fact]
    public void TheConfigEntryTakesTheValueWrittenInThePluginsCfgFile()
    {
        Game.LoadPlugin();
        string folder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "config");
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "talmerel.inscryption.act2arena.cfg");
        // The file uses the plugin's section and key names, so the reload below reads true from
        // it.
        File.WriteAllText(file, "[Keep modded cards]\n# Wll modded cards spawn in a tower\nsmc = true\n");
        try
        {
            // Removing the first load's patches before reloading keeps LifeLostSequence at exactly
            // one prefix instead of two.
            new Harmony("talmerel.inscryption.act2arena").UnpatchAll("talmerel.inscryption.act2arena");
            new GameObject("SecondLoad").AddComponent<Plugin>();
            Assert.True(Plugin.keepmoded.Value);
            var lifeLost = AccessTools.Method(typeof(DiskCardGame.Part1BossOpponent), "LifeLostSequence");
            Assert.Single(Harmony.GetPatchInfo(lifeLost).Prefixes);
        }
        finally
        {
            // The file and the static config value are reset so later tests see the default again.
            File.Delete(file);
            Plugin.keepmoded.Value = false;
        }
    }
}
