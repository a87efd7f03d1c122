// Stand-in for the card game's encounters and opponents (DiskCardGame, GBC): blueprints, encounter data,
// turn plans, the opponent with its queue, and the two chapters' boss base classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DiskCardGame
{
    public class EncounterBlueprintData : ScriptableObject
    {
        public class CardBlueprint
        {
            public CardInfo card;
        }

        public List<List<CardBlueprint>> turns = new List<List<CardBlueprint>>();
    }

    public class EncounterData
    {
        public Opponent.Type opponentType;
        public string aiId;
        public List<List<CardInfo>> opponentTurnPlan = new List<List<CardInfo>>();

        public EncounterBlueprintData Blueprint { get; set; }
        public int Difficulty { get; set; }
    }

    public static class EncounterBuilder
    {
        public static List<List<CardInfo>> BuildOpponentTurnPlan(EncounterBlueprintData blueprint, int difficulty, bool removeLockedCards)
        {
            // This stub ignores difficulty and removeLockedCards and copies each blueprint turn's
            // cards as listed; only entries whose card is null are dropped. The game's builder
            // uses the difficulty to choose each turn's cards.
            return blueprint.turns.Select(turn => turn.Where(b => b.card != null).Select(b => b.card).ToList()).ToList();
        }
    }

    public class AI
    {
    }

    public class Opponent : ManagedBehaviour
    {
        public enum Type { Default, ProspectorBoss, AnglerBoss, TrapperTraderBoss, TelegrapherBoss, PhotographerBoss, CanvasBoss, LeshyBoss }

        public AI AI { get; set; }
        public int NumLives { get; set; }
        public Type OpponentType { get; set; }
        public List<List<CardInfo>> TurnPlan { get; set; } = new List<List<CardInfo>>();
        public EncounterBlueprintData Blueprint { get; set; }
        public int Difficulty { get; set; }
        public int ExtraTurnsToSurrender { get; set; }
        public bool Surrendered { get; set; }
        public List<PlayableCard> Queue { get; } = new List<PlayableCard>();

        public List<CardSlot> QueuedSlots => Queue.Select(c => c.QueuedSlot).ToList();

        static BoardManager Board => Singleton<BoardManager>.Instance;

        /// <summary>The boss class "XBossOpponent" for boss type "XBoss" (two lives), else a one-life PixelOpponent.</summary>
        public static Opponent SpawnOpponent(EncounterData encounter)
        {
            System.Type type = CustomType.GetType("DiskCardGame", encounter.opponentType + "Opponent") ?? typeof(GBC.PixelOpponent);
            Opponent opponent = (Opponent)new GameObject("Opponent").AddComponent(type);
            opponent.OpponentType = encounter.opponentType;
            opponent.NumLives = encounter.opponentType == Type.Default ? 1 : 2;
            opponent.AI = new AI();
            opponent.TurnPlan = opponent.ModifyTurnPlan(encounter.opponentTurnPlan);
            opponent.Blueprint = encounter.Blueprint;
            opponent.Difficulty = encounter.Difficulty;
            Console.WriteLine("[opponent] " + type.Name + " spawned");
            return opponent;
        }

        public List<List<CardInfo>> ModifyTurnPlan(List<List<CardInfo>> turnPlan) => turnPlan;

        /// <summary>A queued card waits in the queue slot at the index of the board slot it will take.</summary>
        void PutInQueue(PlayableCard card, CardSlot slot)
        {
            card.QueuedSlot = slot;
            ((CardSlot)Board.OpponentQueueSlots[Board.opponentSlots.IndexOf(slot)]).Card = card;
            Queue.Add(card);
            Console.WriteLine("[queue] " + card.Info.name + " for slot " + slot.Index);
        }

        public IEnumerator QueueCard(CardInfo cardInfo, CardSlot slot, bool doTween = true, bool changeView = true, bool setStartPosition = true)
        {
            PlayableCard card = CardSpawner.SpawnPlayableCard(cardInfo);
            card.SetIsOpponentCard(true);
            PutInQueue(card, slot);
            yield return new WaitForSeconds(0.1f);
        }

        public IEnumerator ReturnCardToQueue(PlayableCard card, float tweenLength)
        {
            CardSlot slot = card.Slot;
            slot.Card = null;
            card.Slot = null;
            PutInQueue(card, slot);
            yield return new WaitForSeconds(tweenLength);
        }

        public IEnumerator ClearQueue()
        {
            BoardManager.RemoveCards(Board.OpponentQueueSlots.Cast<CardSlot>());
            Queue.Clear();
            Console.WriteLine("[queue] cleared");
            yield return null;
        }

        public IEnumerator ClearBoard()
        {
            BoardManager.RemoveCards(Board.opponentSlots);
            Console.WriteLine("[board] opponent's side cleared");
            yield return null;
        }

        public IEnumerator ReplaceBlueprint(string blueprintId)
        {
            Blueprint = Resources.LoadAll<EncounterBlueprintData>("Data").First(b => b.name == blueprintId);
            TurnPlan = EncounterBuilder.BuildOpponentTurnPlan(Blueprint, Difficulty, false);
            Console.WriteLine("[blueprint] " + blueprintId);
            yield return null;
        }

        public virtual IEnumerator IntroSequence(EncounterData encounter)
        {
            yield break;
        }

        public virtual IEnumerator StartNewPhaseSequence()
        {
            yield break;
        }
    }

    public class Part1BossOpponent : Opponent
    {
        public virtual IEnumerator LifeLostSequence() => OriginalSequence("Part1BossOpponent.LifeLostSequence");

        public virtual IEnumerator OutroSequence() => OriginalSequence("Part1BossOpponent.OutroSequence");

        public virtual IEnumerator GrizzlyGlitchSequence() => OriginalSequence("Part1BossOpponent.GrizzlyGlitchSequence");

        public override IEnumerator IntroSequence(EncounterData encounter) => OriginalSequence("Part1BossOpponent.IntroSequence");

        public T InstantiateBossBehaviour<T>() where T : Component => gameObject.AddComponent<T>();
    }

    public class Part3BossOpponent : Opponent
    {
        string BossName => GetType().Name.Replace("BossOpponent", "");

        public string PreIntroDialogueId => BossName + "PreIntro";

        public string PostDefeatedDialogueId => BossName + "Defeated";

        public string BossLoopID => "part3_boss_" + BossName.ToLower();

        public void StartMainAudioLoop(string loopId) => AudioController.Instance.SetLoopAndPlay(loopId, 0, true, true);

        public virtual IEnumerator CleanupBossEffects() => OriginalSequence("Part3BossOpponent.CleanupBossEffects");

        public virtual IEnumerator BossDefeatedSequence() => OriginalSequence("Part3BossOpponent.BossDefeatedSequence");

        public override IEnumerator IntroSequence(EncounterData encounter) => OriginalSequence("Part3BossOpponent.IntroSequence");

        public virtual IEnumerator StartBattleSequence() => OriginalSequence("Part3BossOpponent.StartBattleSequence");
    }
}

namespace GBC
{
    public class PixelOpponent : DiskCardGame.Opponent
    {
    }
}
