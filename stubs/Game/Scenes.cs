// Stand-in for the pixel chapter's scenes (GBC): the encounter manager and scene loader, and the overworld
// map with its navigation grid, zones and player. Loading a scene destroys the old scene's objects, all but
// the persistent ones, then builds what the plug-in finds in the new one.
using System;
using System.Linq;
using DiskCardGame;
using Pixelplacement.TweenSystem;
using UnityEngine;

namespace GBC
{
    public class GBCEncounterManager : ManagedBehaviour
    {
        public static GBCEncounterManager Instance { get; set; }

        public void LoadOverworldScene() => SceneLoader.Load(SaveData.Data.overworldScene, BuildOverworld);

        public void LoadBattleScene() => SceneLoader.Load("GBC_CardBattle", BuildBattle);

        static T Add<T>(string name, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        static void BuildOverworld()
        {
            Transform grid = Add<NavigationGrid>("NavigationGrid", new GameObject("Map").transform).transform;
            NavigationGrid navigation = grid.GetComponent<NavigationGrid>();
            navigation.zones[3, 2] = Add<NavigationZone2D>("StartingIsland", grid);
            navigation.zones[3, 2].gameObject.AddComponent<ZoneEntrance>();
            Add<OverworldPlayerController>("Player");
            Add<TextBox>("TextBox");
        }

        static CardSlot Slot(string name, bool playerSlot, int index, Transform board)
        {
            CardSlot slot = Add<CardSlot>(name + index, board);
            slot.isPlayerSlot = playerSlot;
            slot.Index = index;
            slot.transform.position = new Vector3(-1.5f + index * 1.35f, playerSlot ? -0.5f : name == "QueueSlot" ? 1.5f : 0.5f, 0f);
            return slot;
        }

        /// <summary>Four player slots facing four opponent slots, and a queue slot behind each opponent slot.</summary>
        static void BuildBattle()
        {
            Add<TurnManager>("TurnManager");
            PixelBoardManager board = Add<PixelBoardManager>("PixelBoard");
            for (int i = 0; i < 4; i++)
            {
                CardSlot player = Slot("PlayerSlot", true, i, board.transform);
                CardSlot opponent = Slot("OpponentSlot", false, i, board.transform);
                player.opposingSlot = opponent;
                opponent.opposingSlot = player;
                board.playerSlots.Add(player);
                board.opponentSlots.Add(opponent);
                board.queueSlots.Add(Slot("QueueSlot", false, i, board.transform));
            }
            Add<PlayerHand>("PlayerHand");
            Add<CardSpawner>("CardSpawner");
            Add<ViewManager>("ViewManager");
            Add<ResourcesManager>("ResourcesManager");
            Add<LifeManager>("LifeManager");
            Add<PixelBossSkull>("BossSkull");
            InBattleDialogueSpeakers speakers = Add<InBattleDialogueSpeakers>("DialogueSpeakers");
            foreach (DialogueSpeaker.Character character in new[] { DialogueSpeaker.Character.Leshy, DialogueSpeaker.Character.Fingers })
            {
                DialogueSpeaker speaker = speakers.gameObject.AddComponent<DialogueSpeaker>();
                speaker.characterId = character;
                speakers.speakers.Add(speaker);
            }
            Add<DialogueHandler>("DialogueHandler");
            Add<TextBox>("TextBox");
            Add<CameraEffects>("CameraEffects");
            Add<InteractionCursor>("InteractionCursor");
            Add<GamepadInputHandler>("GamepadInputHandler");
            Add<PixelBoardSpriteSetter>("BoardSpriteSetter");
            Add<GBCUIManager>("GBCUI");
        }
    }

    public static class SceneLoader
    {
        public static string ActiveSceneName { get; private set; }

        public static void Load(string sceneName, Action build)
        {
            GameObject.all.Where(go => !go.persistent).ToList().ForEach(go => go.Destroy());
            ActiveSceneName = sceneName;
            Console.WriteLine("[scene] " + sceneName);
            foreach (Type persistent in new[] { typeof(TweenEngine), typeof(AudioController) })
            {
                if (!GameObject.all.Any(go => go.components.Any(persistent.IsInstanceOfType)))
                {
                    UnityEngine.Object.DontDestroyOnLoad(new GameObject(persistent.Name).AddComponent(persistent));
                }
            }
            build();
        }
    }

    public class NavigationZone2D : ManagedBehaviour
    {
    }

    public class NavigationGrid : ManagedBehaviour
    {
        public NavigationZone2D[,] zones = new NavigationZone2D[8, 4];
    }

    public class OverworldPlayerController : ManagedBehaviour
    {
        public virtual void Start() => Console.WriteLine("[overworld] the player stands on the map");
    }

    public class ZoneEntrance : ManagedBehaviour
    {
        public virtual void EnterZone() => Console.WriteLine("[zone] entering " + name);
    }
}
