/*
 * Tests for the tower mode on the overworld: where its zone sits, and how entering it runs floors.
 * Entering prompts once for Normal or Golly mode, then runs battles floor by floor until a loss
 * returns to the overworld. Scripted input lines choose the mode and each battle's win or loss.
 * Entrance state is static, so each test resets AlreadyStarted or the instance before it runs. One
 * helper swaps the loaded card list to check which cards Normal floors can draw, and restores it
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using act2arena;
using DiskCardGame;
using GBC;
using UnityEngine;
using Xunit;
using Entrance = act2arena.Plugin.TowerEntrance.ReplaceHowZoneEntranceWorksForTheTower;

public class TowerTests
{
    /// <summary>
    /// Triggers the tower zone's entrance, as walking into it would.
    /// </summary>
    static void EnterTower() => GameObject.Find("TowerGridZone").GetComponent<ZoneEntrance>().EnterZone();

    [Fact]
    public void TheTowerStandsOnTheOverworldWithItsZoneInTheGrid()
    {
        // A nonzero floor count before loading checks that loading the overworld resets it to 0.
        Plugin.completedfloors = 4;
        Game.Overworld();
        GameObject tower = GameObject.Find("TowerGridZone");
        Assert.Equal(0, Plugin.completedfloors);
        Assert.Equal(17, tower.layer);
        Assert.Equal(1.235f, tower.transform.position.x);
        Assert.Equal(-0.128f, tower.transform.position.y);
        // The tower's navigation zone must be registered at grid cell [6, 2].
        Assert.Same(tower.GetComponent<NavigationZone2D>(), GameObject.Find("Map/NavigationGrid").GetComponent<NavigationGrid>().zones[6, 2]);
        Texture2D art = GameObject.Find("TowerSprite").GetComponent<SpriteRenderer>().sprite.texture;
        Assert.Equal(new[] { 16, 32 }, new[] { art.width, art.height });
    }

    [Fact]
    public void EnteringTheTowerStartsOneRunAndOtherZonesKeepTheGamesEntrance()
    {
        Entrance.AlreadyStarted = false;
        Game.Overworld("0\nlose\n");
        // A second entry while the run is going must not start another, so the mode prompt appears
        // once. Other zones keep the game's own entrance.
        EnterTower();
        EnterTower();
        GameObject.Find("Map/NavigationGrid/StartingIsland").GetComponent<ZoneEntrance>().EnterZone();
        Engine.Run();
        string output = Game.Output.ToString();
        Assert.Single(output.Split((char)10), l => l.Contains("Which mode of tower you should play?"));
        Assert.Contains("[zone] entering StartingIsland", output);
        Assert.Equal("Normal", Entrance.Mode);
    }

    [Fact]
    public void NormalFloorsGoOnAfterAWinAndALossReturnsToTheOverworld()
    {
        Entrance.AlreadyStarted = false;
        // Answers: Normal mode, win floor 1, lose floor 2. This gives two one-life battles, and
        // then the game returns to the overworld.
        Game.Overworld("0\nwin\nlose\n");
        EnterTower();
        Engine.Run();
        string output = Game.Output.ToString();
        Assert.Contains("[prompt] 0: Normal Mode.  1: Golly Mode.", output);
        Assert.Contains("[textbox] Leshy: The current floor is: 1", output);
        Assert.Contains("[textbox] Leshy: The current floor is: 2", output);
        Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("[battle] Default with 1 lives")));
        Assert.DoesNotContain("[original] Deck.GetFairHand", output);
        Assert.Equal(SaveData.Data.overworldScene, SceneLoader.ActiveSceneName);
        Assert.NotNull(GameObject.Find("TowerGridZone"));
        List<CardInfo> deck = SaveData.Data.deck.Cards;
        // The deck check fixes its size at 20, the first five cards and the last card.
        Assert.Equal(20, deck.Count);
        Assert.Equal(new[] { "Stoat", "Wolf", "Rabbit", "Raven", "Porcupine" }, deck.Take(5).Select(c => c.name));
        Assert.Equal("Squirrel", deck.Last().name);
    }

    /// <summary>On floor 6 the pool is halved, so the strongest eligible card is always drawn.</summary>
    static string NormalFloorSixPlan(bool keepModdedCards)
    {
        List<CardInfo> data = ScriptableObjectLoader<CardInfo>.AllData;
        List<CardInfo> loaded = data.ToList();
        data.Clear();
        data.Add(loaded.Find(c => c.name == "Stoat"));
        // The list is rebuilt as Stoat at index 0 and holograms at 1 to 234, so the first 235
        // entries hold no Grizzly. Grizzly is at 235 and Squirrel at 236.
        data.AddRange(Enumerable.Range(0, 234).Select(i => loaded.Find(c => c.name == "Tree_Hologram")));
        data.Add(loaded.Find(c => c.name == "Grizzly"));
        data.Add(loaded.Find(c => c.name == "Squirrel"));
        try
        {
            Game.Overworld("lose\n");
            Plugin.keepmoded.Value = keepModdedCards;
            Plugin.completedfloors = 5;
            // Clearing the instance and choosing the mode directly runs one floor without entering
            // the zone.
            Entrance.__instance = null;
            Entrance.ModeChosen("Normal");
            Game.Play(Entrance.RunTowerFloor());
            return Game.Output.ToString().Split('\n').First(l => l.StartsWith("[battle]"));
        }
        finally
        {
            Plugin.keepmoded.Value = false;
            data.Clear();
            data.AddRange(loaded);
        }
    }

    [Fact]
    public void NormalFloorsTakeOnlyTheFirst235LoadedCardsUnlessModdedCardsAreKept()
    {
        // Without kept modded cards, Grizzly is outside the first 235 entries and the plan holds
        // only Stoats. With them, Grizzly is eligible and Stoat is never drawn.
        Assert.Matches(@"turn plan: (Stoat(, | \| |  \| )?)+", NormalFloorSixPlan(false));
        Assert.DoesNotContain("Grizzly", NormalFloorSixPlan(false));
        Assert.DoesNotContain("Stoat", NormalFloorSixPlan(true));
    }

    [Fact]
    public void GollyFloorsFightAnAllowedBossWithItsSequencerAndSpeakers()
    {
        Entrance.AlreadyStarted = false;
        Game.Overworld("1\nlose\n");
        EnterTower();
        // Golly mode picks a boss at random, so the test waits until an opponent exists and then
        // checks properties every allowed boss shares.
        Game.RunUntil(() => Singleton<TurnManager>.Instance?.Opponent != null);
        Opponent boss = Singleton<TurnManager>.Instance.Opponent;
        Assert.Equal("Golly", Entrance.Mode);
        Assert.Contains("Boss", boss.OpponentType.ToString());
        Assert.NotEqual(Opponent.Type.LeshyBoss, boss.OpponentType);
        Assert.Equal(boss.OpponentType + "Opponent", boss.GetType().Name);
        // The special sequencer must be the DiskCardGame type named by the game's sequencer id for
        // that boss.
        Assert.Equal(CustomType.GetType("DiskCardGame", BossBattleSequencer.GetSequencerIdForBoss(boss.OpponentType)), Singleton<TurnManager>.Instance.SpecialSequencer?.GetType());
        Assert.Equal(boss.NumLives, Singleton<PixelBossSkull>.Instance.lives);
        var speakers = Singleton<InBattleDialogueSpeakers>.Instance;
        Assert.All(new[] { DialogueSpeaker.Character.Playful, DialogueSpeaker.Character.Leif, DialogueSpeaker.Character.Nikola, DialogueSpeaker.Character.Bailiff },
            c => Assert.NotNull(speakers.GetSpeaker(c)));
        Engine.Run();
        Assert.Equal(SaveData.Data.overworldScene, SceneLoader.ActiveSceneName);
    }

    [Fact]
    public void BlueprintSimilarityScoresEveryPairAndKeepsItsCounting()
    {
        // Phase-two blueprints are left out. Each of the three bosses must score itself higher
        // than any other blueprint name.
        string[] blueprints = Resources.LoadAll<EncounterBlueprintData>("Data").Select(b => b.name.ToLower()).Where(b => !b.Contains("p2")).ToArray();
        foreach (string boss in new[] { "prospectorboss", "telegrapherboss", "photographerboss" })
        {
            int own = StringExtensions.CompareTalmerel(boss, boss);
            Assert.All(blueprints.Where(b => b != boss), b => Assert.True(StringExtensions.CompareTalmerel(b, boss) < own, b + " against " + boss));
        }
        // Fixed values from the similarity comparison, so any change to its counting shows up
        // here.
        Assert.Equal(2, "bb".CompareTalmerel("b"));
        Assert.Equal(1, "aaaa".CompareTalmerel("a"));
        Assert.Equal(0, "abc".CompareTalmerel("xyz"));
    }
}
