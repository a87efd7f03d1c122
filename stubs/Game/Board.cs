// Stand-in for the card game's battle board (DiskCardGame, GBC): view, hand, spawner, resources, lives,
// slots and board, the turn manager's battle sequence, camera transitions and the pixel UI. Actions
// without state to show are logged; the battle's result is read from standard input ("win" or "lose").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GBC;
using UnityEngine;

namespace DiskCardGame
{
    public enum View { Default, BoardCentered }

    public enum ViewLockState { Locked, Unlocked }

    public class ViewController
    {
        public ViewLockState LockState { get; set; }
    }

    public class ViewManager : ManagedBehaviour
    {
        public View currentView;

        public ViewController Controller { get; } = new ViewController();

        /// <summary>
        /// Only the view is stored. Immediate and lockAfter are ignored, so Controller.LockState
        /// stays as it was, whereas the game's view manager locks the controller when lockAfter is
        /// set.
        /// </summary>
        public void SwitchToView(View view, bool immediate, bool lockAfter) => currentView = view;
    }

    public class CardSpawner : ManagedBehaviour
    {
        public static PlayableCard SpawnPlayableCard(CardInfo info)
        {
            PlayableCard card = new GameObject(info.name).AddComponent<PlayableCard>();
            card.Info = info;
            return card;
        }

        public IEnumerator SpawnCardToHand(CardInfo info, float transitionLength)
        {
            Singleton<PlayerHand>.Instance.CardsInHand.Add(SpawnPlayableCard(info));
            Console.WriteLine("[hand] " + info.name);
            yield return new WaitForSeconds(transitionLength);
        }
    }

    public class PlayerHand : ManagedBehaviour
    {
        public List<PlayableCard> CardsInHand = new List<PlayableCard>();

        public bool PlayingLocked { get; set; }
    }

    public class ResourcesManager : ManagedBehaviour
    {
        public void ForceGemsUpdate() => Console.WriteLine("[resources] gems updated");
    }

    public class Scales
    {
    }

    public class LifeManager : ManagedBehaviour
    {
        public Scales Scales { get; } = new PixelScales();
    }

    public class BoardManager : ManagedBehaviour
    {
        public List<CardSlot> playerSlots = new List<CardSlot>();
        public List<CardSlot> opponentSlots = new List<CardSlot>();
        public List<HighlightedInteractable> queueSlots = new List<HighlightedInteractable>();

        public List<CardSlot> PlayerSlotsCopy => new List<CardSlot>(playerSlots);

        public List<CardSlot> OpponentSlotsCopy => new List<CardSlot>(opponentSlots);

        public List<HighlightedInteractable> OpponentQueueSlots => queueSlots;

        public IEnumerator CreateCardInSlot(CardInfo info, CardSlot slot, float transitionLength = 0.1f, bool resolveTriggers = true)
        {
            PlayableCard card = CardSpawner.SpawnPlayableCard(info);
            card.SetIsOpponentCard(!slot.isPlayerSlot);
            // AssignCardToSlot ignores resolveTriggers, so no trigger runs when the card lands,
            // whereas the game runs board triggers for the placed card when it is true.
            yield return AssignCardToSlot(card, slot, transitionLength, null, resolveTriggers);
        }

        public IEnumerator AssignCardToSlot(PlayableCard card, CardSlot slot, float transitionDuration, Action tweenCompleteCallback, bool resolveTriggers)
        {
            if (card.Slot != null)
            {
                card.Slot.Card = null;
            }
            card.Slot = slot;
            slot.Card = card;
            Console.WriteLine("[board] " + card.Info.name + " in " + (slot.isPlayerSlot ? "player" : "opponent") + " slot " + slot.Index);
            yield return new WaitForSeconds(transitionDuration);
            tweenCompleteCallback?.Invoke();
        }

        public static void RemoveCards(IEnumerable<CardSlot> slots)
        {
            foreach (CardSlot slot in slots.Where(s => s.Card != null))
            {
                slot.Card.gameObject.Destroy();
                slot.Card = null;
            }
        }

        public IEnumerator ClearBoard()
        {
            RemoveCards(playerSlots.Concat(opponentSlots));
            Console.WriteLine("[board] cleared");
            yield return null;
        }
    }

    public class SpecialBattleSequencer : ManagedBehaviour
    {
    }

    public class BossBattleSequencer : SpecialBattleSequencer
    {
        /// <summary>A boss type "XBoss" is played with the "XBattleSequencer".</summary>
        public static string GetSequencerIdForBoss(Opponent.Type bossType) => bossType.ToString().Replace("Boss", "") + "BattleSequencer";
    }

    public class TurnManager : ManagedBehaviour
    {
        public Opponent opponent;

        public Opponent Opponent => opponent;
        public int TurnNumber { get; set; }
        public bool GameEnded { get; set; }
        public bool PlayerWon { get; set; }
        public SpecialBattleSequencer SpecialSequencer { get; set; }

        public void UpdateSpecialSequencer(string sequencerId)
        {
            Type type = CustomType.GetType("DiskCardGame", sequencerId);
            SpecialSequencer = type == null ? null : (SpecialBattleSequencer)gameObject.AddComponent(type);
        }

        /// <summary>The opponent's intro, the player's opening hand, then the player's result.</summary>
        public IEnumerator GameSequence(EncounterData encounter)
        {
            Console.WriteLine("[battle] " + opponent.OpponentType + " with " + opponent.NumLives + " lives, turn plan: "
                + string.Join(" | ", opponent.TurnPlan.Select(turn => string.Join(", ", turn.Select(c => c.name)))));
            yield return opponent.IntroSequence(encounter);
            // No turn is played. After the intro the player only gets four cards, and the result
            // is typed in, whereas the game plays turns until one side wins.
            foreach (CardInfo card in new Deck(SaveData.Data.deck.Cards).GetFairHand(4))
            {
                yield return Singleton<CardSpawner>.Instance.SpawnCardToHand(card, 0f);
            }
            Console.WriteLine("[battle] win or lose?");
            // Only "win" after trimming counts as a win. Any other text is a loss, and so is end
            // of input, where ReadLine gives null.
            PlayerWon = Console.In.ReadLine()?.Trim() == "win";
            GameEnded = true;
            Console.WriteLine(PlayerWon ? "[battle] won" : "[battle] lost");
        }
    }
}

namespace GBC
{
    using DiskCardGame;

    public class CameraEffects : ManagedBehaviour
    {
        IEnumerator Transition(string kind)
        {
            Console.WriteLine("[transition] " + kind);
            yield return new WaitForSeconds(0.5f);
        }

        public IEnumerator QuillTransitionIn() => Transition("Quill");

        public IEnumerator BrushTransitionIn() => Transition("Brush");

        public IEnumerator CameraTransitionIn() => Transition("Camera");

        public IEnumerator ScannerTransitionIn() => Transition("Scanner");

        public void FadeOut() => Console.WriteLine("[transition] fade out");
    }

    public class PixelScales : Scales
    {
        public void Shake() => Console.WriteLine("[scales] shake");
    }

    public class PixelBossSkull : ManagedBehaviour
    {
        public int lives;

        public void ShowLives(int lives)
        {
            this.lives = lives;
            Console.WriteLine("[skull] " + lives + " lives");
        }
    }

    public class PixelCardAnimationController : CardAnimationController
    {
        public bool expanded;
        public bool markedForSacrifice;

        public void ShowExpanded() => expanded = true;

        public void SetMarkedForSacrifice(bool marked) => markedForSacrifice = marked;
    }

    public class PixelBoardManager : BoardManager
    {
    }

    public class PixelBoardSpriteSetter : ManagedBehaviour
    {
        public enum BoardTheme { Nature, Undead, Future }

        public BoardTheme theme;

        public void SetSpritesForTheme(BoardTheme theme)
        {
            this.theme = theme;
            Console.WriteLine("[theme] " + theme);
        }
    }

    public class GBCUIManager : ManagedBehaviour
    {
        public static GBCUIManager Instance => FindObjectOfType<GBCUIManager>();
    }

    public class GenericUIButton : ManagedBehaviour
    {
        public Action<GenericUIButton> OnButtonDown;
    }
}
