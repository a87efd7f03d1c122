// Stand-in for the card game's bosses and their mechanics (DiskCardGame): Trapper/Trader with its trade
// for pelts and steel trap, Prospector with the pickaxe, Angler with the fish hook, Telegrapher with its
// telegraph service (no server here), friend cards and keyboard, Photographer with board snapshots, and
// Canvas with composite rules. Patched methods keep the game's own sequence, which only logs that it ran.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DiskCardGame.CompositeRules;
using GBC;
using UnityEngine;

namespace DiskCardGame
{
    public class TrapperTraderBossOpponent : Part1BossOpponent
    {
        public TradeCardsForPelts tradeForPelts;

        /// <summary>Empties the opponent's side and gives the player back the pelts on the board.</summary>
        public IEnumerator ClearBoardAndReturnPlayedPelts()
        {
            yield return ClearBoard();
            foreach (CardSlot slot in Singleton<BoardManager>.Instance.PlayerSlotsCopy.FindAll(s => s.Card != null && s.Card.Info.HasTrait(Trait.Pelt)))
            {
                CardInfo pelt = slot.Card.Info;
                BoardManager.RemoveCards(new[] { slot });
                yield return Singleton<CardSpawner>.Instance.SpawnCardToHand(pelt, 0.1f);
            }
        }

        public override IEnumerator IntroSequence(EncounterData encounter) => OriginalSequence("TrapperTraderBossOpponent.IntroSequence");

        public override IEnumerator StartNewPhaseSequence() => OriginalSequence("TrapperTraderBossOpponent.StartNewPhaseSequence");
    }

    public class TradeCardsForPelts : ManagedBehaviour
    {
        public virtual IEnumerator Initialize() => OriginalSequence("TradeCardsForPelts.Initialize");

        public virtual IEnumerator TradePhase(int numQueueCards, int numOpponentSlotCards, int queueCostTier, int opponentSlotCostTier, string preTradeDialogueId, string postTradeDialogueId)
        {
            return OriginalSequence("TradeCardsForPelts.TradePhase");
        }

        /// <summary>Board cards of the board cost tier first, then queue cards of the queue cost tier.</summary>
        public List<CardInfo> GenerateTradeCards(int numQueueCards, int numOpponentSlotCards, int queueCostTier, int opponentSlotCostTier, int randomSeed)
        {
            List<CardInfo> pool = ScriptableObjectLoader<CardInfo>.AllData.FindAll(c => c.metaCategories.Contains(CardMetaCategory.GBCPlayable));
            List<CardInfo> cards = new List<CardInfo>();
            foreach (int tier in Enumerable.Repeat(opponentSlotCostTier, numOpponentSlotCards).Concat(Enumerable.Repeat(queueCostTier, numQueueCards)))
            {
                List<CardInfo> ofTier = pool.FindAll(c => c.CostTier == tier);
                List<CardInfo> choices = ofTier.Count > 0 ? ofTier : pool;
                cards.Add(CardLoader.GetCardByName(choices[SeededRandom.Range(0, choices.Count, randomSeed++)].name));
            }
            return cards;
        }

        /// <summary>A pelt of the hand is given for the card, which leaves its slot or the queue for the hand.</summary>
        public void OnTradableSelected(HighlightedInteractable slot, PlayableCard card)
        {
            PlayerHand hand = Singleton<PlayerHand>.Instance;
            PlayableCard pelt = hand.CardsInHand.Find(c => c.Info.HasTrait(Trait.Pelt));
            if (pelt == null || card == null)
            {
                return;
            }
            hand.CardsInHand.Remove(pelt);
            pelt.gameObject.Destroy();
            ((CardSlot)slot).Card = null;
            card.Slot = null;
            Singleton<TurnManager>.Instance.Opponent.Queue.Remove(card);
            card.SetIsOpponentCard(false);
            hand.CardsInHand.Add(card);
            Console.WriteLine("[trade] " + pelt.Info.name + " for " + card.Info.name);
        }

        public bool PeltInHand() => Singleton<PlayerHand>.Instance.CardsInHand.Exists(c => c.Info.HasTrait(Trait.Pelt));
    }

    /// <summary>The steel trap ability on a card.</summary>
    public class SteelTrap : ManagedBehaviour
    {
        public PlayableCard Card => GetComponent<PlayableCard>();

        public IEnumerator PreSuccessfulTriggerSequence()
        {
            Console.WriteLine("[ability] SteelTrap triggered");
            yield return null;
        }

        public IEnumerator CreateDrawnCard() => Singleton<CardSpawner>.Instance.SpawnCardToHand(CardLoader.GetCardByName("PeltWolf"), 0.25f);

        public IEnumerator LearnAbility(float delay)
        {
            Console.WriteLine("[ability] SteelTrap learned");
            yield return new WaitForSeconds(delay);
        }

        public virtual IEnumerator OnDie(bool wasSacrifice, PlayableCard killer) => OriginalSequence("SteelTrap.OnDie");
    }

    public class PickAxeSlam : ManagedBehaviour
    {
        public virtual IEnumerator Initialize() => OriginalSequence("PickAxeSlam.Initialize");

        public virtual IEnumerator StrikeCardSlot(CardSlot slot) => OriginalSequence("PickAxeSlam.StrikeCardSlot");

        public virtual IEnumerator CleanUp() => OriginalSequence("PickAxeSlam.CleanUp");
    }

    public class ProspectorBossOpponent : Part1BossOpponent
    {
        public PickAxeSlam pickAxeSlam;

        public override IEnumerator IntroSequence(EncounterData encounter) => OriginalSequence("ProspectorBossOpponent.IntroSequence");

        public override IEnumerator StartNewPhaseSequence() => OriginalSequence("ProspectorBossOpponent.StartNewPhaseSequence");

        public virtual IEnumerator StrikeGoldSequence() => OriginalSequence("ProspectorBossOpponent.StrikeGoldSequence");
    }

    public class ProspectorBattleSequencer : BossBattleSequencer
    {
        public bool bloodhoundMessageShown;
        public bool muleMessageShown;

        public virtual IEnumerator OnSlotTargetedForAttack(CardSlot slot, PlayableCard attacker) => OriginalSequence("ProspectorBattleSequencer.OnSlotTargetedForAttack");

        public virtual IEnumerator OnOtherCardDie(PlayableCard card, CardSlot deathSlot, bool fromCombat, PlayableCard killer)
        {
            return OriginalSequence("ProspectorBattleSequencer.OnOtherCardDie");
        }
    }

    public class FishHookGrab : ManagedBehaviour
    {
        public PlayableCard hookTargetCard;
        public CardSlot hookTargetSlot;
        public int numGrabs;

        public bool AimingHook { get; set; }

        public virtual IEnumerator Initialize() => OriginalSequence("FishHookGrab.Initialize");

        public virtual IEnumerator AimHook(CardSlot slot) => OriginalSequence("FishHookGrab.AimHook");

        public virtual void SetHookTargetSlot(CardSlot slot)
        {
            Console.WriteLine("[original] FishHookGrab.SetHookTargetSlot");
            hookTargetSlot = slot;
            hookTargetCard = slot?.Card;
        }

        public virtual IEnumerator TeachMechanicSequence(string dialogueId) => OriginalSequence("FishHookGrab.TeachMechanicSequence");

        public virtual IEnumerator PullHook() => OriginalSequence("FishHookGrab.PullHook");

        public virtual IEnumerator CancelHook() => OriginalSequence("FishHookGrab.CancelHook");
    }

    public class AnglerBossOpponent : Part1BossOpponent
    {
        public override IEnumerator IntroSequence(EncounterData encounter) => OriginalSequence("AnglerBossOpponent.IntroSequence");
    }

    /// <summary>The telegraph service has no server here: both calls fail, unless a test left a card in pending.</summary>
    public static class NetworkManager
    {
        public static BuildACardInfo pending;

        public static void Login(Action onSuccess, Action onFailure) => onFailure();

        public static void ReceiveTeleCard(Action<string, BuildACardInfo> onSuccess, Action onFailure)
        {
            BuildACardInfo card = pending;
            pending = null;
            if (card != null)
            {
                onSuccess("tele-card", card);
            }
            else
            {
                onFailure();
            }
        }
    }

    public static class FriendCardCreator
    {
        /// <summary>A friend card whose attack (two points each) and health spend the stat points.</summary>
        public static CardInfo NextFriendToCard(int statPoints)
        {
            int attack = statPoints / 5;
            return new CardInfo { name = "FriendCard", displayedName = "Friend", baseAttack = attack, baseHealth = statPoints - attack * 2, energyCost = Math.Min(6, statPoints / 3) };
        }
    }

    /// <summary>Typed text: one line of standard input, cut to maxInputLength.</summary>
    public class KeyboardInputHandler : ManagedBehaviour
    {
        public int maxInputLength = 100;

        public bool EnteredInput { get; set; }
        public string KeyboardInput { get; set; } = "";

        void Update()
        {
            if (!EnteredInput)
            {
                // Update blocks on a whole line of standard input and takes it in one go, whereas
                // the game builds KeyboardInput from key presses frame by frame.
                string line = Console.In.ReadLine() ?? "";
                KeyboardInput = line.Length > maxInputLength ? line.Substring(0, maxInputLength) : line;
                EnteredInput = true;
            }
        }
    }

    public class TelegrapherBossOpponent : Part3BossOpponent
    {
        public int[] FRIEND_CARDS_PLAN_P1 = { 0, 1, 1, 2, 1, 2, 2 };
        public int[] FRIEND_CARDS_PLAN_P2 = { 2, 1, 2 };
        public int[] adjustedFriendCardsPlanP2;

        public IEnumerator PlayMole()
        {
            Console.WriteLine("[telegrapher] mole");
            yield return new WaitForSeconds(0.25f);
        }

        public IEnumerator SendCardSequence()
        {
            Console.WriteLine("[telegrapher] send card");
            yield return new WaitForSeconds(0.25f);
        }

        public void SetLoopTrack(bool secondTrack, float fadeDuration) => AudioController.Instance.SetLoopVolume(secondTrack ? 1f : 0f, fadeDuration, 2, false);

        public override IEnumerator StartBattleSequence() => OriginalSequence("TelegrapherBossOpponent.StartBattleSequence");

        public override IEnumerator StartNewPhaseSequence() => OriginalSequence("TelegrapherBossOpponent.StartNewPhaseSequence");

        public virtual IEnumerator QueueNewCards(bool doTween = true, bool changeView = true) => OriginalSequence("TelegrapherBossOpponent.QueueNewCards");
    }

    public class TelegrapherBattleSequencer : BossBattleSequencer
    {
        public string teleCardId;
        public CardInfo teleCardInfo;
        public bool receivedCard;

        public TelegrapherBossOpponent Telegrapher => Singleton<TurnManager>.Instance.Opponent as TelegrapherBossOpponent;

        public virtual IEnumerator ReceiveTeleCardSequence() => OriginalSequence("TelegrapherBattleSequencer.ReceiveTeleCardSequence");
    }

    public class BoardState
    {
        public class CardState
        {
            public CardInfo info;
            public List<CardModificationInfo> temporaryMods;
            public PlayableCardStatus status;
        }

        public class SlotState
        {
            public CardState card;
        }

        public List<SlotState> slots = new List<SlotState>();
    }

    public class PhotographerSnapshotManager : ManagedBehaviour
    {
        public enum SnapshotSubject { Board }

        public BoardState currentSnapshot;

        static List<CardSlot> AllSlots => Singleton<BoardManager>.Instance.PlayerSlotsCopy.Concat(Singleton<BoardManager>.Instance.OpponentSlotsCopy).ToList();

        public void TakeSnapshot(SnapshotSubject subject)
        {
            currentSnapshot = new BoardState();
            foreach (CardSlot slot in AllSlots)
            {
                PlayableCard card = slot.Card;
                currentSnapshot.slots.Add(new BoardState.SlotState
                {
                    card = card == null ? null : new BoardState.CardState { info = card.Info, temporaryMods = new List<CardModificationInfo>(card.TemporaryMods), status = new PlayableCardStatus(card.Status) },
                });
            }
            Console.WriteLine("[snapshot] taken");
            StartCoroutine(CaptureSnapshotTexture());
        }

        public void RevertToBoardSnapshot(BoardState snapshot) => StartCoroutine(Revert(snapshot));

        IEnumerator Revert(BoardState snapshot)
        {
            List<CardSlot> slots = AllSlots;
            BoardManager.RemoveCards(slots);
            for (int i = 0; i < slots.Count; i++)
            {
                if (snapshot.slots[i].card != null)
                {
                    yield return ApplySlotState(snapshot.slots[i], slots[i]);
                }
            }
            Console.WriteLine("[snapshot] reverted");
        }

        public virtual IEnumerator CaptureSnapshotTexture() => OriginalSequence("PhotographerSnapshotManager.CaptureSnapshotTexture");

        public virtual IEnumerator ApplySlotState(BoardState.SlotState slotState, CardSlot slot)
        {
            return OriginalSequence("PhotographerSnapshotManager.ApplySlotState");
        }
    }

    public class PhotographerBossOpponent : Part3BossOpponent
    {
        public override IEnumerator StartBattleSequence() => OriginalSequence("PhotographerBossOpponent.StartBattleSequence");

        public override IEnumerator StartNewPhaseSequence() => OriginalSequence("PhotographerBossOpponent.StartNewPhaseSequence");
    }

    public class PhotographerBattleSequencer : BossBattleSequencer
    {
        public PhotographerSnapshotManager snapshotManager;

        void Awake() => snapshotManager = gameObject.AddComponent<PhotographerSnapshotManager>();

        public virtual IEnumerator DroneSequence() => OriginalSequence("PhotographerBattleSequencer.DroneSequence");
    }

    public class CanvasBossOpponent : Part3BossOpponent
    {
        public void InitializeAudioSources() => Console.WriteLine("[audio] canvas layers ready");

        public void FadeInAudioLayer(int layer) => Console.WriteLine("[loop] canvas layer " + layer);

        public override IEnumerator IntroSequence(EncounterData encounter) => OriginalSequence("CanvasBossOpponent.IntroSequence");

        public override IEnumerator StartNewPhaseSequence() => OriginalSequence("CanvasBossOpponent.StartNewPhaseSequence");
    }

    public class CompositeRuleTriggerHandler : ManagedBehaviour
    {
        public List<CompositeBattleRule> rules = new List<CompositeBattleRule>();
        public bool triggeringDisabled;
        public int triggersThisTurn;

        public List<CompositeBattleRule> Rules => rules;

        public int NumRules => rules.Count;

        public void AddRule(CompositeBattleRule rule) => rules.Add(rule);

        public IEnumerator BreakInfiniteLoop()
        {
            triggeringDisabled = true;
            Console.WriteLine("[rules] infinite loop broken");
            yield return null;
        }

        public virtual IEnumerator ExecuteRulesWithTrigger(Trigger t, PlayableCard card) => OriginalSequence("CompositeRuleTriggerHandler.ExecuteRulesWithTrigger");
    }

    public class CanvasBattleSequencer : BossBattleSequencer
    {
        public CompositeBattleRule currentRule;
        public CompositeRuleTriggerHandler rulesHandler;
        public bool made3rdRule;
        public int turnsSincePhase2;

        public CanvasBossOpponent CanvasBoss => Singleton<TurnManager>.Instance.Opponent as CanvasBossOpponent;

        void Awake() => rulesHandler = gameObject.AddComponent<CompositeRuleTriggerHandler>();

        public virtual IEnumerator CreatePhase2Rule() => OriginalSequence("CanvasBattleSequencer.CreatePhase2Rule");

        public virtual IEnumerator CreateRuleSequence() => OriginalSequence("CanvasBattleSequencer.CreateRuleSequence");

        public virtual IEnumerator OnUpkeep(bool playerUpkeep) => OriginalSequence("CanvasBattleSequencer.OnUpkeep");
    }
}

namespace DiskCardGame.CompositeRules
{
    public enum Trigger { TurnStart, PlayCard, SlotTargeted, Death }

    public class Effect
    {
        public string Description { get; set; }

        public bool CanExecute() => true;

        public IEnumerator Execute(PlayableCard card)
        {
            Console.WriteLine("[effect] " + Description);
            yield return null;
        }
    }

    public class CompositeBattleRule
    {
        public static Trigger[] AVAILABLE_TRIGGERS = { Trigger.TurnStart, Trigger.PlayCard, Trigger.SlotTargeted, Trigger.Death };

        public static Effect[] AVAILABLE_EFFECTS =
        {
            new Effect { Description = "THE CARD GAINS 1 POWER" },
            new Effect { Description = "THE CARD TAKES 1 DAMAGE" },
            new Effect { Description = "DRAW A CARD" },
            new Effect { Description = "THE OPPONENT TAKES 1 DAMAGE" },
        };

        public Trigger trigger;
        public Effect effect;

        /// <summary>Steps back to the previous option that no existing rule uses yet (wrapping around).</summary>
        static T Previous<T>(T[] options, T current, Func<T, bool> used)
        {
            int index = Math.Max(0, Array.IndexOf(options, current));
            for (int step = 1; step < options.Length; step++)
            {
                T option = options[(index - step + options.Length) % options.Length];
                if (!used(option))
                {
                    return option;
                }
            }
            return current;
        }

        public void DecrementTrigger(List<CompositeBattleRule> rules) => trigger = Previous(AVAILABLE_TRIGGERS, trigger, t => rules.Exists(r => r.trigger == t));

        public void DecrementEffect(List<CompositeBattleRule> rules) => effect = Previous(AVAILABLE_EFFECTS, effect, e => rules.Exists(r => r.effect == e));

        public bool IsValid() => effect != null;
    }
}
