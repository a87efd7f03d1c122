// Stand-in for the card game's save (DiskCardGame, GBC): the save file of the pixel chapter with its deck,
// collection, past runs, chapter data, random seed and learned mechanics.
using System.Collections.Generic;

namespace DiskCardGame
{
    public enum MechanicsConcept { TelegrapherFriendCards, FishHook }

    public static class ProgressionData
    {
        public static bool LearnedMechanic(MechanicsConcept mechanic) => SaveManager.saveFile.learnedMechanics.Contains(mechanic);

        public static void SetMechanicLearned(MechanicsConcept mechanic) => SaveManager.saveFile.learnedMechanics.Add(mechanic);
    }

    public class RunState
    {
    }

    public class Part3SaveData
    {
        public int canvasBossEyeIndex;
        public int canvasBossMouthIndex;
    }

    public class SaveFile
    {
        public int randomSeed = 5000;
        public List<RunState> pastRuns = new List<RunState>();
        public GBC.SaveData gbcData = new GBC.SaveData();
        public Part3SaveData part3Data = new Part3SaveData();
        public HashSet<MechanicsConcept> learnedMechanics = new HashSet<MechanicsConcept>();

        public bool IsPart2 { get; set; } = true;

        public int GetCurrentRandomSeed() => randomSeed;
    }

    public static class SaveManager
    {
        public static SaveFile saveFile = new SaveFile();

        public static SaveFile SaveFile => saveFile;

        /// <summary>Opens the pixel chapter's save: a starting deck of four cards and a small collection.</summary>
        public static void LoadFromFile()
        {
            saveFile = new SaveFile();
            foreach (string name in new[] { "Stoat", "Wolf", "Rabbit", "Raven" })
            {
                saveFile.gbcData.deck.AddCard(CardLoader.GetCardByName(name));
            }
            foreach (string name in new[] { "Porcupine", "Automaton", "Bat", "Skeleton", "Mantis", "Ant" })
            {
                saveFile.gbcData.collection.AddCard(CardLoader.GetCardByName(name));
            }
        }
    }
}

namespace GBC
{
    using DiskCardGame;

    public class SaveData
    {
        public DeckInfo deck = new DeckInfo();
        public CardCollectionInfo collection = new CardCollectionInfo();
        public string overworldScene = "GBC_WorldMap";

        public static SaveData Data => SaveManager.saveFile.gbcData;
    }
}
