/*
 * Tests for the nature bosses, run through a scripted game harness: each test starts a battle with
 * Game.Battle, plays boss coroutines with Game.Play or Engine.Run, and checks board, hand and
 * queue state along with the text log. Much of the log is checked for order with (?s) regexes, and
 * for the "[original]" tag, which the harness writes when the game's own method body runs. In the
 * pixel chapter, the patched sequences must run instead of the game's own, so that tag must be
 * absent. Setting SaveManager.saveFile.IsPart2 to false switches this, and the game's methods then
 * run again.
 */
using System.Linq;
using DiskCardGame;
using GBC;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own battle, so tests only share the player hand singleton exposed below.
/// </summary>
public class NatureBossTests
{
    static PlayerHand Hand => Singleton<PlayerHand>.Instance;

    [Fact]
    public void Part1BossesShakeTheScalesOnALostLifeAndSkipIntroOutroAndGlitch()
    {
        // A Part 1 boss's life loss should shake the scales and lower the pixel boss skull's life
        // count, while its outro, glitch and intro produce no tagged call to the game's own
        // methods.
        ProspectorBossOpponent boss = Game.Battle<ProspectorBossOpponent>(Opponent.Type.ProspectorBoss);
        Part1BossOpponent part1 = new GameObject("Part1Boss").AddComponent<Part1BossOpponent>();
        Game.Play(Game.All(boss.LifeLostSequence(), boss.OutroSequence(), boss.GrizzlyGlitchSequence(), part1.IntroSequence(null)));
        string output = Game.Output.ToString();
        Assert.Contains("[scales] shake", output);
        Assert.Equal(2, Singleton<PixelBossSkull>.Instance.lives);
        Assert.DoesNotContain("[original]", output);
    }

    [Fact]
    public void OutsideThePixelChapterTheGamesOwnSequencesRun()
    {
        TrapperTraderBossOpponent boss = Game.Battle<TrapperTraderBossOpponent>(Opponent.Type.TrapperTraderBoss);
        // With the pixel-chapter flag cleared, every patched call below should fall through to the
        // game's method, and no scales should shake.
        SaveManager.saveFile.IsPart2 = false;
        FishHookGrab hook = boss.InstantiateBossBehaviour<FishHookGrab>();
        hook.SetHookTargetSlot(Game.PlayerSlot(0));
        Game.Play(Game.All(boss.LifeLostSequence(), boss.IntroSequence(null), boss.InstantiateBossBehaviour<PickAxeSlam>().Initialize()));
        string output = Game.Output.ToString();
        Assert.Contains("[original] FishHookGrab.SetHookTargetSlot", output);
        Assert.Contains("[original] Part1BossOpponent.LifeLostSequence", output);
        Assert.Contains("[original] TrapperTraderBossOpponent.IntroSequence", output);
        Assert.Contains("[original] PickAxeSlam.Initialize", output);
        Assert.DoesNotContain("[scales]", output);
    }

    [Fact]
    public void TrapperTraderIntroPlaysItsDialogueLoopsAndSound()
    {
        TrapperTraderBossOpponent boss = Game.Battle<TrapperTraderBossOpponent>(Opponent.Type.TrapperTraderBoss);
        string output = Game.Play(Game.All(boss.IntroSequence(null), boss.InstantiateBossBehaviour<TradeCardsForPelts>().Initialize()));
        // The regex fixes the order: ambient loop, pre-intro line, base loop, intro line, then the
        // knives-enter sound.
        Assert.Matches("(?s)boss_trappertrader_ambient.*TrapperTraderPreIntro.*boss_trappertrader_base.*TrapperTraderIntro.*trapper_knives_enter", output);
        Assert.DoesNotContain("[original]", output);
    }

    [Fact]
    public void TrapperTraderPhaseTwoTradesBoardAndQueueCardsForPelts()
    {
        TrapperTraderBossOpponent boss = Game.Battle<TrapperTraderBossOpponent>(Opponent.Type.TrapperTraderBoss);
        // A one-card turn plan is queued so the test can check that phase two empties it.
        boss.TurnPlan.Add(new[] { CardLoader.GetCardByName("Stoat") }.ToList());
        Game.Place("Wolf", Game.OpponentSlot(0));
        Game.Place("PeltWolf", Game.PlayerSlot(1));
        BoardManager board = Singleton<BoardManager>.Instance;
        Game.Loader.StartCoroutine(boss.StartNewPhaseSequence());
        // The phase waits for the player's picks, so the harness runs until every opponent queue
        // slot has a cursor handler, which means the trade is open.
        Game.RunUntil(() => board.OpponentQueueSlots.All(q => q.CursorSelectStarted != null));

        Assert.Empty(boss.TurnPlan);
        // The player holds two pelts here, so exactly two trades are possible before the pelts run
        // out.
        Assert.Equal(2, Hand.CardsInHand.Count(c => c.Info.name == "PeltWolf"));
        Assert.True(Hand.PlayingLocked);
        Assert.Equal(4, boss.Queue.Count);
        // While trading, the costs of all opponent cards, on the board and in the queue, are
        // shown.
        Assert.All(board.opponentSlots, s => Assert.False(s.Card.RenderInfo.hiddenCost));
        Assert.All(boss.Queue, c => Assert.False(c.RenderInfo.hiddenCost));
        PlayableCard boardCard = Game.OpponentSlot(2).Card;
        // First trade: the board card in opponent slot 2. Second trade: the card in queue slot 1.
        // Each costs one pelt.
        Game.OpponentSlot(2).CursorSelectStarted(Game.OpponentSlot(2));
        CardSlot queueSlot = (CardSlot)board.OpponentQueueSlots[1];
        PlayableCard queuedCard = queueSlot.Card;
        queueSlot.CursorSelectStarted(queueSlot);
        Engine.Run();

        // After two trades, both chosen cards are in hand and no pelt is left. The queue drops
        // from 4 to 3 and slot 2 is empty.
        Assert.Contains(boardCard, Hand.CardsInHand);
        Assert.Contains(queuedCard, Hand.CardsInHand);
        Assert.DoesNotContain(Hand.CardsInHand, c => c.Info.name == "PeltWolf");
        Assert.Null(Game.OpponentSlot(2).Card);
        Assert.Equal(3, boss.Queue.Count);
        // Closing the trade removes every selection handler, hides the costs again and unlocks
        // playing from the hand.
        Assert.All(board.opponentSlots.Concat(board.OpponentQueueSlots), s => Assert.Null(s.CursorSelectStarted));
        Assert.All(board.opponentSlots.Where(s => s.Card != null).Select(s => s.Card).Concat(boss.Queue), c => Assert.True(c.RenderInfo.hiddenCost));
        Assert.False(Hand.PlayingLocked);
        Assert.Matches("(?s)TrapperTraderPrePhase2.*TrapperTraderPhase2.*TrapperTraderPreTrade.*TrapperTraderPostTrade", Game.Output.ToString());
    }

    [Fact]
    public void ASteelTrapKillsOnlyACardStandingOppositeIt()
    {
        Game.Battle<TrapperTraderBossOpponent>(Opponent.Type.TrapperTraderBoss);
        PlayableCard trap = Game.Place("Stoat", Game.PlayerSlot(0));
        trap.gameObject.AddComponent<SteelTrap>();
        Game.Place("Wolf", Game.OpponentSlot(0));
        PlayableCard lonelyTrap = Game.Place("Stoat", Game.PlayerSlot(1));
        lonelyTrap.gameObject.AddComponent<SteelTrap>();

        // A trap with nothing opposite it dies without effect: no pelt reaches the hand and no
        // ability is logged.
        string output = Game.Play(lonelyTrap.Die(false));
        Assert.Empty(Hand.CardsInHand);
        Assert.DoesNotContain("[ability]", output);
        // The trap opposite the Wolf takes both cards off the board and gives exactly one
        // PeltWolf.
        output = Game.Play(trap.Die(false));
        Assert.Null(Game.OpponentSlot(0).Card);
        Assert.Null(Game.PlayerSlot(0).Card);
        Assert.Equal("PeltWolf", Hand.CardsInHand.Single().Info.name);
        Assert.Contains("[ability] SteelTrap learned", output);
    }

    [Fact]
    public void ProspectorStrikesGoldOnEveryPlayerCardAndLoadsItsSecondBlueprint()
    {
        ProspectorBossOpponent boss = Game.Battle<ProspectorBossOpponent>(Opponent.Type.ProspectorBoss);
        string output = Game.Play(boss.IntroSequence(null));
        Assert.NotNull(boss.pickAxeSlam);
        Assert.Matches("(?s)boss_prospector_base.*ProspectorPreIntro.*ProspectorIntro", output);
        Game.Place("Stoat", Game.PlayerSlot(0));
        Game.Place("Wolf", Game.PlayerSlot(2));
        // A queued Bat lets the test check that phase two clears the queue.
        Game.Play(boss.QueueCard(CardLoader.GetCardByName("Bat"), Game.OpponentSlot(1)));

        output = Game.Play(Game.All(boss.StartNewPhaseSequence(), boss.pickAxeSlam.CleanUp()));
        // Gold nuggets replace the player cards in slots 0 and 2 only, and the empty slots stay
        // empty. The two metal hits in the log match these two cards.
        Assert.Equal(new[] { "GoldNugget", null, "GoldNugget", null }, Enumerable.Range(0, 4).Select(i => Game.PlayerSlot(i).Card?.Info.name));
        Assert.Empty(boss.Queue);
        Assert.Equal("ProspectorBossP2", boss.Blueprint.name);
        Assert.Matches("(?s)THAR'S GOLD IN THEM CARDS!.*metal_object_hit#1.*metal_object_hit#1.*G-G-GOLD! I'VE STRUCK GOLD!", output);
        Assert.DoesNotContain("[original]", output);
    }

    [Fact]
    public void ProspectorFindsNoGoldOnAnEmptyBoardAndAnswersTargetsAndDeaths()
    {
        ProspectorBossOpponent boss = Game.Battle<ProspectorBossOpponent>(Opponent.Type.ProspectorBoss);
        ProspectorBattleSequencer sequencer = Game.Sequencer<ProspectorBattleSequencer>();
        // On an empty board the strike finds no gold. Targeting a slot and a card death then set
        // the bloodhound and mule message flags.
        string output = Game.Play(Game.All(boss.StrikeGoldSequence(), sequencer.OnSlotTargetedForAttack(Game.PlayerSlot(0), null), sequencer.OnOtherCardDie(null, null, true, null)));
        Assert.Matches("(?s)N-... NO GOLD\\?.*THAR'S GOLD IN THEM CARDS!.*ProspectorMuleKilled", output);
        Assert.True(sequencer.bloodhoundMessageShown && sequencer.muleMessageShown);
        Assert.DoesNotContain("[original]", output);
    }

    [Fact]
    public void AnglerHooksPlayerCardsToItsSideAndLearnsTheHookAfterTwoGrabs()
    {
        AnglerBossOpponent boss = Game.Battle<AnglerBossOpponent>(Opponent.Type.AnglerBoss);
        string output = Game.Play(boss.IntroSequence(null));
        FishHookGrab hook = Object.FindObjectOfType<FishHookGrab>();
        Assert.Matches("(?s)AnglerPreIntro.*boss_angler_base.*AnglerIntro.*angler_fish_enter", output);
        PlayableCard stoat = Game.Place("Stoat", Game.PlayerSlot(0));
        PlayableCard wolf = Game.Place("Wolf", Game.PlayerSlot(1));
        PlayableCard bat = Game.Place("Bat", Game.OpponentSlot(1));
        PixelCardAnimationController Anim(PlayableCard card) => (PixelCardAnimationController)card.Anim;

        // Aiming at slot 0 marks the Stoat, and retargeting to slot 1 must move the mark to the
        // Wolf.
        Game.Play(Game.All(hook.Initialize(), hook.AimHook(Game.PlayerSlot(0))));
        Assert.True(hook.AimingHook && Anim(stoat).markedForSacrifice);
        hook.SetHookTargetSlot(Game.PlayerSlot(1));
        Assert.Same(wolf, hook.hookTargetCard);
        Assert.False(Anim(stoat).markedForSacrifice);
        Assert.True(Anim(wolf).markedForSacrifice);
        output = Game.Play(hook.PullHook());
        // Pulling the hook puts the Wolf in opponent slot 1 as an angler-hooked opponent card. The
        // Bat stays queued behind that slot.
        Assert.Same(bat, boss.Queue.Single());
        Assert.Same(Game.OpponentSlot(1), bat.QueuedSlot);
        Assert.Same(wolf, Game.OpponentSlot(1).Card);
        Assert.True(wolf.opponentCard && wolf.Status.anglerHooked);
        Assert.False(hook.AimingHook || Anim(wolf).markedForSacrifice);
        Assert.Contains("[dialogue] TeachFishHookPull", output);
        // One grab only plays the teaching line; the mechanic counts as learned after the second
        // grab.
        Assert.False(ProgressionData.LearnedMechanic(MechanicsConcept.FishHook));

        Game.Play(Game.All(hook.AimHook(Game.PlayerSlot(0)), hook.PullHook()));
        Assert.Same(stoat, Game.OpponentSlot(0).Card);
        Assert.Equal(2, hook.numGrabs);
        Assert.True(ProgressionData.LearnedMechanic(MechanicsConcept.FishHook));
        // Once the mechanic is learned, asking to teach it again plays no dialogue.
        output = Game.Play(hook.TeachMechanicSequence("TeachFishHookPull"));
        Assert.DoesNotContain("[dialogue]", output);
        Assert.DoesNotContain("[original]", output);
    }

    [Fact]
    public void CancellingTheHookClearsItsTarget()
    {
        // Cancelling after aiming must clear the aiming flag, both hook targets and the card's
        // sacrifice mark.
        AnglerBossOpponent boss = Game.Battle<AnglerBossOpponent>(Opponent.Type.AnglerBoss);
        FishHookGrab hook = boss.InstantiateBossBehaviour<FishHookGrab>();
        PlayableCard stoat = Game.Place("Stoat", Game.PlayerSlot(0));
        Game.Play(Game.All(hook.AimHook(Game.PlayerSlot(0)), hook.CancelHook()));
        Assert.False(hook.AimingHook);
        Assert.Null(hook.hookTargetSlot);
        Assert.Null(hook.hookTargetCard);
        Assert.False(((PixelCardAnimationController)stoat.Anim).markedForSacrifice);
    }
}
