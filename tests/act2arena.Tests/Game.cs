// Test helper: plays the loader's part (the plug-in on a persistent object, once per process, as the
// loader does) and the game's (save, scenes, battles, the player's typed lines, the engine's frames).
using System;
using System.Collections;
using System.IO;
using act2arena;
using DiskCardGame;
using GBC;
using UnityEngine;

static class Game
{
    public static Plugin Loader;
    public static StringWriter Output = new StringWriter();

    public static void LoadPlugin()
    {
        if (Loader == null)
        {
            GameObject loader = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(loader);
            Loader = loader.AddComponent<Plugin>();
        }
    }

    /// <summary>The player's lines for what follows; the output is read from here on.</summary>
    public static void Input(string lines)
    {
        Console.SetIn(new StringReader(lines));
        Output = new StringWriter();
        Console.SetOut(Output);
    }

    public static void NewGame(string input = "")
    {
        LoadPlugin();
        Engine.running.Clear();
        SaveManager.LoadFromFile();
        Input(input);
    }

    public static void Overworld(string input = "")
    {
        NewGame(input);
        new GameObject("GBCEncounterManager").AddComponent<GBCEncounterManager>().LoadOverworldScene();
        Engine.Run();
    }

    /// <summary>A battle scene against the opponent of that type, with its sequencer, as the tower sets it up.</summary>
    public static T Battle<T>(Opponent.Type type, string input = "") where T : Opponent
    {
        NewGame(input);
        new GameObject("GBCEncounterManager").AddComponent<GBCEncounterManager>().LoadBattleScene();
        TurnManager turnManager = Singleton<TurnManager>.Instance;
        turnManager.opponent = Opponent.SpawnOpponent(new EncounterData { opponentType = type });
        turnManager.UpdateSpecialSequencer(BossBattleSequencer.GetSequencerIdForBoss(type));
        return (T)turnManager.opponent;
    }

    public static T Sequencer<T>() where T : SpecialBattleSequencer => (T)Singleton<TurnManager>.Instance.SpecialSequencer;

    public static CardSlot PlayerSlot(int index) => Singleton<BoardManager>.Instance.playerSlots[index];

    public static CardSlot OpponentSlot(int index) => Singleton<BoardManager>.Instance.opponentSlots[index];

    public static PlayableCard Place(string card, CardSlot slot)
    {
        Play(Singleton<BoardManager>.Instance.CreateCardInSlot(CardLoader.GetCardByName(card), slot, 0f));
        return slot.Card;
    }

    /// <summary>Runs a sequence as the game would, on the loader's object, until nothing is left to run; returns what it printed.</summary>
    public static string Play(IEnumerator sequence, int maxFrames = 20000)
    {
        int start = Output.ToString().Length;
        Loader.StartCoroutine(sequence);
        Engine.Run(maxFrames);
        return Output.ToString().Substring(start);
    }

    public static IEnumerator All(params IEnumerator[] sequences)
    {
        foreach (IEnumerator sequence in sequences)
        {
            yield return sequence;
        }
    }

    public static void RunUntil(Func<bool> condition)
    {
        for (int i = 0; i < 20000 && !condition(); i++)
        {
            Engine.Frame();
        }
    }
}
