using System;
using System.Collections.Generic;
using System.Linq;
using act2arena;
using DiskCardGame;
using Parse;
using UnityEngine;
using Xunit;

public class LeaderboardTests
{
    [Fact]
    public void LoginSignsANewPlayerUpAndCallsSuccessOnce()
    {
        Game.NewGame();
        int successes = 0, failures = 0;
        Plugin.Login(() => successes++, () => failures++);
        Assert.Equal((1, 0), (successes, failures));
        Assert.Equal("https://parseapi.back4app.com/", ParseClient.CurrentConfiguration.ServerURI);
    }

    [Fact]
    public void LoginCallsFailureWhenTheSignUpIsRefusedToo()
    {
        Game.NewGame();
        for (int tick = Environment.TickCount; tick < Environment.TickCount + 3000; tick++)
        {
            ParseUser.registered[tick.ToString()] = "another password";
        }
        int successes = 0, failures = 0;
        Plugin.Login(() => successes++, () => failures++);
        Assert.Equal((0, 1), (successes, failures));
    }

    [Fact]
    public void CardDescriptionNamesTheStatIconTheFirstKeywordAndTheLaterAbilities()
    {
        Game.NewGame();
        CardInfo ant = CardLoader.GetCardByName("Ant");
        // With a stat icon, the first ability shows only by name after the icon's text, and later
        // ones follow "Also:" with their descriptions; Raven's expected string is a single ability
        // description.
        Assert.Equal("The power of Ant is the number of Ants on your side. Airborne\nAlso: Once Ant is struck, the striker takes 1 damage. ",
            Plugin.CardDescription(ant, new List<Ability> { Ability.Flying, Ability.Sharp }));
        CardInfo raven = CardLoader.GetCardByName("Raven");
        Assert.Equal("Raven attacks the opponent directly, over the cards in its way. ", Plugin.CardDescription(raven, raven.abilities));
    }

    [Fact]
    public void ASavedDeckIsReadBackIntoCardsWithItsStats()
    {
        Game.NewGame();
        ParseObject.stored.Clear();
        List<CardInfo> deck = SaveManager.saveFile.gbcData.deck.Cards;
        // deck[1] is the Wolf saved with id 2: +2 attack and +1 health make it 5/3 over its base
        // 3/2, and the loaded Wolf must still show 3/2 after the deck is read back.
        deck[1].Mods.Add(new CardModificationInfo { attackAdjustment = 2, healthAdjustment = 1 });
        deck.Add(CardLoader.GetCardByName("Mantis"));
        Plugin.SaveTheDeck();
        Plugin.Leaderboardtestinside();
        Assert.Equal("ArenaPlayer", Plugin.previousgotdeck.Item2);
        Assert.Contains("Card in a deck with id 2 is Wolf it stats are 5/3 and its description is", Plugin.previousgotdeck.Item1);
        List<CardInfo> cards = Plugin.TunrDescriptionsIntoCards(Plugin.previousgotdeck.Item1);
        Assert.Equal(deck.Select(c => (c.name, c.Attack, c.Health)), cards.Select(c => (c.name, c.Attack, c.Health)));
        CardInfo loadedWolf = ScriptableObjectLoader<CardInfo>.AllData.Find(c => c.name == "Wolf");
        Assert.Equal((3, 2), (loadedWolf.baseAttack, loadedWolf.baseHealth));
        Assert.Equal(new[] { Ability.Sharp, Ability.Flying }, cards[4].abilities.ToArray());
    }

    [Fact]
    public void UnknownCardNamesComeBackAsBareCards()
    {
        Game.NewGame();
        // A name with no matching card still yields a card named and displayed by that name, with
        // the 7/8 taken from the text.
        CardInfo card = Plugin.TunrDescriptionsIntoCards("Card in a deck with id 1 is Unknown it stats are 7/8 and its description is  \n").Single();
        Assert.Equal(("Unknown", "Unknown", 7, 8), (card.name, card.displayedName, card.Attack, card.Health));
    }

    [Fact]
    public void LoadTextureReadsTheArtBesideThePluginPointFiltered()
    {
        Game.NewGame();
        Texture2D texture = Plugin.LoadTexture("Act2Arena");
        Assert.Equal((16, 32, FilterMode.Point), (texture.width, texture.height, texture.filterMode));
    }

    [Fact]
    public void ClampCapsAtOneBelowMax()
    {
        // With max 5, 3 and 4 pass unchanged, while 5 and 6 both become 4.
        Assert.Equal(new[] { 3, 4, 4, 4 }, new[] { 3, 4, 5, 6 }.Select(v => Plugin.Clamp(v, 5)));
    }
}
