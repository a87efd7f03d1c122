// The start: plays the mod loader's part (loads the plug-in onto a persistent object) and the game's
// (opens the pixel chapter's save, loads the overworld, walks the player into the tower zone), then runs
// the engine until nothing is left to run. The player's choices come from standard input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using DiskCardGame;
using GBC;
using UnityEngine;

static class Program
{
    static void Main()
    {
        GameObject loader = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(loader);
        Assembly plugins = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "act2arena.dll"));
        Type pluginType = plugins.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        BepInPlugin plugin = pluginType.GetCustomAttribute<BepInPlugin>();
        Console.WriteLine("[loader] Loading [" + plugin.Name + " " + plugin.Version + "]");
        loader.AddComponent(pluginType);

        SaveManager.LoadFromFile();
        new GameObject("GBCEncounterManager").AddComponent<GBCEncounterManager>().LoadOverworldScene();
        Engine.Run();
        GameObject tower = GameObject.Find("TowerGridZone");
        Texture2D towerArt = GameObject.Find("TowerSprite").GetComponent<SpriteRenderer>().sprite.texture;
        Console.WriteLine("[overworld] " + tower.name + " at (" + tower.transform.position.x + ", " + tower.transform.position.y + ") on layer " + tower.layer
            + ", tower sprite " + towerArt.width + "x" + towerArt.height + ", zone [6, 2] " + (GameObject.Find("Map/NavigationGrid").GetComponent<NavigationGrid>().zones[6, 2] ? "set" : "empty"));
        Console.WriteLine("[overworld] the player walks into " + tower.name);
        GameObject.Find("TowerGridZone").GetComponent<ZoneEntrance>().EnterZone();
        Engine.Run();
    }
}
