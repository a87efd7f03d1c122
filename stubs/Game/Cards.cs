// Stand-in for the card game's cards (DiskCardGame): card data, modifications, abilities and stat icons,
// cards in play and the slots they stand in, collections, decks and the opening hand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DiskCardGame
{
    public enum Ability { Brittle, Sharp, Flying }

    public enum SpecialStatIcon { None, Ants }

    public enum Trait { Pelt, Terrain }

    public enum GemType { }

    public enum CardMetaCategory { GBCPlayable }

    public enum SpecialTriggeredAbility { }

    public class CardInfo : ScriptableObject
    {
        public string displayedName;
        public int baseAttack;
        public int baseHealth;
        public int energyCost;
        public int cost;
        public int bonesCost;
        public List<GemType> gemsCost = new List<GemType>();
        public Sprite pixelPortrait;
        public List<CardMetaCategory> metaCategories = new List<CardMetaCategory>();
        public List<Ability> abilities = new List<Ability>();
        public List<SpecialTriggeredAbility> specialAbilities = new List<SpecialTriggeredAbility>();
        public List<Trait> traits = new List<Trait>();
        public SpecialStatIcon specialStatIcon;

        public SpecialStatIcon SpecialStatIcon => specialStatIcon;

        public List<CardModificationInfo> Mods { get; set; } = new List<CardModificationInfo>();

        public int Attack => baseAttack + Mods.Sum(m => m.attackAdjustment);

        public int Health => baseHealth + Mods.Sum(m => m.healthAdjustment);

        public int CostTier => cost + bonesCost / 3 + energyCost / 2 + gemsCost.Count;

        public bool HasTrait(Trait trait) => traits.Contains(trait);

        public bool HasAbility(Ability ability) => abilities.Contains(ability);

        public CardInfo Clone()
        {
            CardInfo copy = (CardInfo)Copy();
            copy.Mods = new List<CardModificationInfo>(Mods);
            return copy;
        }
    }

    public class CardModificationInfo
    {
        public int attackAdjustment;
        public int healthAdjustment;
        public int energyCostAdjustment;
        public string nameReplacement;

        /// <summary>An attack point is worth two, a health point one.</summary>
        public int GetPowerLevel() => attackAdjustment * 2 + healthAdjustment;
    }

    public class BuildACardInfo
    {
        public CardModificationInfo mod;

        public CardInfo ToCardInfo()
        {
            CardInfo card = CardLoader.GetCardByName("!BUILDACARD_BASE");
            card.Mods.Add(mod);
            return card;
        }
    }

    public static class CardLoader
    {
        /// <summary>A copy of the loaded card, so changes to it stay with the copy.</summary>
        public static CardInfo GetCardByName(string name) => ScriptableObjectLoader<CardInfo>.AllData.Find(c => c.name == name)?.Clone();
    }

    public class AbilityInfo
    {
        public bool keywordAbility;
        public string rulebookName;
        public string rulebookDescription;

        public string LocalizedRulebookDescription => Localization.Translate(rulebookDescription);
    }

    public static class AbilitiesUtil
    {
        public static AbilityInfo GetInfo(Ability ability) => GameData.Abilities[ability];
    }

    public class StatIconInfo
    {
        public string gbcDescription;

        public static StatIconInfo GetIconInfo(SpecialStatIcon icon) => GameData.StatIcons[icon];
    }

    public class CardRenderInfo
    {
        public bool hiddenCost = true;
    }

    public class CardAnimationController
    {
    }

    public class PlayableCardStatus
    {
        public bool anglerHooked;

        public PlayableCardStatus()
        {
        }

        public PlayableCardStatus(PlayableCardStatus other) => anglerHooked = other.anglerHooked;
    }

    public class PlayableCard : ManagedBehaviour
    {
        public bool opponentCard;

        public CardInfo Info { get; set; }
        public CardSlot Slot { get; set; }
        public CardSlot QueuedSlot { get; set; }
        public CardRenderInfo RenderInfo { get; } = new CardRenderInfo();
        public CardAnimationController Anim { get; } = new GBC.PixelCardAnimationController();
        public List<CardModificationInfo> TemporaryMods { get; set; } = new List<CardModificationInfo>();
        public PlayableCardStatus Status { get; set; } = new PlayableCardStatus();

        /// <summary>A card with a SteelTrap runs its OnDie while it still stands in its slot, then leaves the board.</summary>
        public IEnumerator Die(bool wasSacrifice, PlayableCard killer = null, bool playSound = true)
        {
            Console.WriteLine("[die] " + Info.name);
            SteelTrap trap = GetComponent<SteelTrap>();
            if (trap != null)
            {
                yield return trap.OnDie(wasSacrifice, killer);
            }
            if (Slot != null)
            {
                Slot.Card = null;
            }
            gameObject.Destroy();
        }

        public void RenderCard()
        {
        }

        public void OnStatsChanged()
        {
        }

        public void SetIsOpponentCard(bool opponentCard) => this.opponentCard = opponentCard;
    }

    public class CardSlot : HighlightedInteractable
    {
        public CardSlot opposingSlot;
        public bool isPlayerSlot;

        public PlayableCard Card { get; set; }
        public int Index { get; set; }
    }

    public class CardCollectionInfo
    {
        public List<CardInfo> Cards { get; } = new List<CardInfo>();

        public void AddCard(CardInfo card) => Cards.Add(card);
    }

    public class DeckInfo : CardCollectionInfo
    {
        public bool IsValidGBCDeck() => Cards.Count >= 20;
    }

    public class Deck
    {
        public List<CardInfo> cards;
        public int randomSeed;

        public Deck(List<CardInfo> cards) => this.cards = new List<CardInfo>(cards);

        /// <summary>Blood is paid by sacrificing free cards of the hand; bones can't be had by turn 2, energy up to 2 can.</summary>
        public bool CardCanBePlayedByTurn2WithHand(CardInfo card, List<CardInfo> hand)
        {
            return card.bonesCost == 0 && card.energyCost <= 2 && card.cost <= hand.Count(c => c != card && c.CostTier == 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<CardInfo> GetFairHand(int numCards, bool includeTier0Card = true, List<CardInfo> existingHand = null)
        {
            // This stub takes the first numCards cards in deck order; includeTier0Card,
            // existingHand and randomSeed play no part, whereas the game's own fair hand is chosen
            // from the deck, not simply taken from its top.
            Console.WriteLine("[original] Deck.GetFairHand");
            return cards.Take(numCards).ToList();
        }
    }
}
