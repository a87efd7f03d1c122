/*
 * Checks Deck.GetFairHand on named card lists, each test starting from a fresh NewGame. The first
 * test deals a three-card hand twenty times and needs Rabbit and Stoat in every hand; the second
 * passes in two cards already in hand.
 */
using System.Collections.Generic;
using System.Linq;
using DiskCardGame;
using Xunit;

public class FairHandTests
{
    static List<CardInfo> Cards(params string[] names) => names.Select(CardLoader.GetCardByName).ToList();

    [Fact]
    public void TheOpeningHandHasTheOneFreeNonBrittleCardAndACardPlayableByTurnTwo()
    {
        Game.NewGame();
        for (int i = 0; i < 20; i++)
        {
            List<CardInfo> deck = Cards("Skeleton", "Grizzly", "Grizzly", "Rabbit", "Moose", "Moose", "Stoat", "Bat", "Grizzly");
            List<string> hand = new Deck(deck).GetFairHand(3, true).Select(c => c.name).ToList();
            Assert.Equal(3, hand.Count);
            Assert.Contains("Rabbit", hand);
            Assert.Contains("Stoat", hand);
        }
    }

    [Fact]
    public void CardsAlreadyInHandAreKeptAndNoCardIsDealtTwice()
    {
        Game.NewGame();
        List<CardInfo> deck = Cards("Rabbit", "Stoat", "Wolf", "Raven", "Bat", "Moose", "Grizzly", "Mantis");
        // These are Wolf and Grizzly; the six-card hand must start with them in that order and
        // hold no entry twice.
        List<CardInfo> existing = new List<CardInfo> { deck[2], deck[6] };
        List<CardInfo> hand = new Deck(deck).GetFairHand(6, false, existing);
        Assert.Equal(6, hand.Count);
        Assert.Equal(existing, hand.Take(2));
        Assert.Equal(6, hand.Distinct().Count());
    }
}
