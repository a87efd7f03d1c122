/*
 * Tests for the tech bosses (Photographer, Telegrapher and Canvas), using the same harness as the
 * nature boss tests: start a battle, run coroutines, then check the board, queue, hand and log.
 * Scripted answers passed to Game.Battle drive the prompts in the Telegrapher build-a-card and
 * Canvas rule choices. Static state on the plugin, such as the drone tutorial flags and the canvas
 * speaker, is reset or checked directly. One test adds a temporary Harmony prefix and always
 * removes it in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using act2arena;
using DiskCardGame;
using DiskCardGame.CompositeRules;
using GBC;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Drone = act2arena.Plugin.pixelphotographer.nopixelphotographertopixel2;

public class TechBossTests
{
    static List<PlayableCard> Hand => Singleton<PlayerHand>.Instance.CardsInHand;

    [Fact]
    public void Part3BossesSkipCleanupPlayOnlyTheDefeatLineAndGoFromIntroIntoBattle()
    {
        PhotographerBossOpponent boss = Game.Battle<PhotographerBossOpponent>(Opponent.Type.PhotographerBoss);
        string output = Game.Play(Game.All(boss.CleanupBossEffects(), boss.BossDefeatedSequence()));
        // Cleanup writes nothing, and the defeat sequence writes only its dialogue line.
        Assert.Equal("[dialogue] PhotographerDefeated", output.Trim());
        output = Game.Play(boss.IntroSequence(null));
        Assert.Matches("(?s)PhotographerPreIntro.*\\[loop\\] part3_boss_photographer.*PhotographerIntro", output);
        Assert.DoesNotContain("[original]", output);
    }

    [Fact]
    public void OutsideThePixelChapterTheGamesOwnSequencesRun()
    {
        TelegrapherBossOpponent boss = Game.Battle<TelegrapherBossOpponent>(Opponent.Type.TelegrapherBoss);
        SaveManager.saveFile.IsPart2 = false;
        string output = Game.Play(Game.All(boss.IntroSequence(null), boss.StartNewPhaseSequence(), Game.Sequencer<TelegrapherBattleSequencer>().ReceiveTeleCardSequence()));
        // Each of the three calls writes exactly one tagged line. After the tag is removed, the
        // lines must name the game's own methods in call order.
        Assert.Equal(new[] { "Part3BossOpponent.IntroSequence", "TelegrapherBossOpponent.StartNewPhaseSequence", "TelegrapherBattleSequencer.ReceiveTeleCardSequence" },
            output.Trim().Split('\n').Select(l => l.Replace("[original] ", "")));
    }

    [Fact]
    public void TelegrapherLogsInAndFailsWithoutAServer()
    {
        TelegrapherBossOpponent boss = Game.Battle<TelegrapherBossOpponent>(Opponent.Type.TelegrapherBoss);
        string output = Game.Play(boss.StartBattleSequence());
        // With no server, the connect attempt fails, and the boss plays its mole line.
        Assert.Matches("(?s)part3_boss_golly.*TelegrapherIntro.*TelegrapherConnectStart.*TelegrapherConnectFailure.*\\[telegrapher\\] mole.*TelegrapherPlayMole", output);
    }

    [Fact]
    public void TelegrapherPhaseTwoRunsBothPatchesAndBuildsTheChosenCard()
    {
        // Builds n lines of the answer "1". The answers feed the build-a-card prompts, and each
        // "0" ends one choice.
        string ones(int n) => string.Concat(Enumerable.Repeat("1\n", n));
        TelegrapherBossOpponent boss = Game.Battle<TelegrapherBossOpponent>(Opponent.Type.TelegrapherBoss,
            ones(13) + "0\n" + ones(7) + "0\n" + ones(4) + "0\nZed the friendly card of many names\n");
        Singleton<TurnManager>.Instance.TurnNumber = 2;
        Game.Place("Stoat", Game.PlayerSlot(0));
        Game.Place("Wolf", Game.OpponentSlot(0));
        string output = Game.Play(boss.StartNewPhaseSequence());

        // The phase-two friend card plan is rewritten to these values.
        Assert.Equal(new[] { 0, 0, 2, 1, 2 }, boss.adjustedFriendCardsPlanP2);
        Assert.Null(Game.PlayerSlot(0).Card);
        Assert.Equal("FriendCard", boss.Queue.Single().Info.name);
        Assert.Matches("(?s)\\[board\\] cleared.*\\[telegrapher\\] send card.*\\[queue\\] FriendCard.*TelegrapherSendCard1.*Fingers: Choose the cost.*TelegrapherSendCardGain", output);
        CardInfo built = Hand.Single().Info;
        CardModificationInfo mod = built.Mods.Single();
        // The built card keeps the base build-a-card name and carries one mod. The typed name is
        // cut to its first 25 characters, which ends at "of ".
        Assert.Equal("!BUILDACARD_BASE", built.name);
        Assert.Equal((6, 2, 1, "Zed the friendly card of "), (mod.energyCostAdjustment, mod.attackAdjustment, mod.healthAdjustment, mod.nameReplacement));
        Assert.DoesNotContain("[original]", output);
    }

    [Fact]
    public void ATeleCardIsDeliveredOrReplacedByAMummy()
    {
        Game.Battle<TelegrapherBossOpponent>(Opponent.Type.TelegrapherBoss);
        TelegrapherBattleSequencer sequencer = Game.Sequencer<TelegrapherBattleSequencer>();
        string output = Game.Play(sequencer.ReceiveTeleCardSequence());
        Assert.Equal("Mummy_Telegrapher", Hand.Single().Info.name);
        Assert.Contains("TelegrapherReceiveCardMummy", output);
        Assert.True(sequencer.receivedCard);

        // A pending network card replaces the Mummy fallback; its +3 attack mod must show on the
        // delivered card.
        NetworkManager.pending = new BuildACardInfo { mod = new CardModificationInfo { attackAdjustment = 3 } };
        output = Game.Play(sequencer.ReceiveTeleCardSequence());
        Assert.Equal(3, Hand.Last().Info.Attack);
        Assert.Equal("tele-card", sequencer.teleCardId);
        Assert.Matches("(?s)TelegrapherReceiveCardSuccess1.*TelegrapherReceiveCardSuccess2", output);
    }

    [Fact]
    public void FriendCardsAreQueuedFreeOnSlotsWithoutPeltsByTheTurnsPlan()
    {
        TelegrapherBossOpponent boss = Game.Battle<TelegrapherBossOpponent>(Opponent.Type.TelegrapherBoss);
        // On turn 1, opponent slots 0 to 2 hold pelts, so the single friend card can only go to
        // slot 3, at zero total cost.
        Singleton<TurnManager>.Instance.TurnNumber = 1;
        for (int i = 0; i < 3; i++)
        {
            Game.Place("PeltWolf", Game.OpponentSlot(i));
        }
        string output = Game.Play(boss.QueueNewCards(true, true));
        PlayableCard friend = boss.Queue.Single();
        Assert.Same(Game.OpponentSlot(3), friend.QueuedSlot);
        Assert.Equal(0, friend.Info.energyCost + friend.Info.cost + friend.Info.bonesCost + friend.Info.gemsCost.Count);
        Assert.Matches("(?s)TelegrapherFriendCards1.*TelegrapherFriendCards2", output);

        // With one life left the phase-two plan is used. Its entry at index 1 is 2, which matches
        // the two queued cards.
        boss.NumLives = 1;
        boss.adjustedFriendCardsPlanP2 = new[] { 0, 2 };
        Game.Play(boss.ClearQueue());
        BoardManager.RemoveCards(Singleton<BoardManager>.Instance.opponentSlots);
        Game.Play(boss.QueueNewCards(true, true));
        Assert.Equal(2, boss.Queue.Count);

        // The friend card creator has no friend to give: nothing is queued and the sequence goes on.
        var harmony = new Harmony("tests.nofriend");
        var nextFriend = AccessTools.Method(typeof(FriendCardCreator), "NextFriendToCard");
        harmony.Patch(nextFriend, prefix: new HarmonyMethod(typeof(TechBossTests), nameof(NoFriend)));
        try
        {
            Game.Play(boss.ClearQueue());
            output = Game.Play(boss.QueueNewCards(true, true));
            Assert.Empty(boss.Queue);
            Assert.DoesNotContain("[error]", output);
        }
        finally
        {
            harmony.Unpatch(nextFriend, HarmonyPatchType.Prefix, harmony.Id);
        }
    }

    /// <summary>
    /// Harmony prefix: it sets the result to null and returns false, so the patched method's body
    /// is skipped.
    /// </summary>
    static bool NoFriend(ref CardInfo __result)
    {
        __result = null;
        return false;
    }

    [Fact]
    public void PhotographerRecreatesSlotStatesAndStartsPhaseTwoWithHolograms()
    {
        PhotographerBossOpponent boss = Game.Battle<PhotographerBossOpponent>(Opponent.Type.PhotographerBoss);
        PhotographerSnapshotManager snapshots = Game.Sequencer<PhotographerBattleSequencer>().snapshotManager;
        var mods = new List<CardModificationInfo> { new CardModificationInfo { attackAdjustment = 1 } };
        // The slot state carries temporary mods and the angler-hooked status; applying it must
        // rebuild the card with both, and in its expanded pose.
        var state = new BoardState.SlotState { card = new BoardState.CardState { info = CardLoader.GetCardByName("Wolf"), temporaryMods = mods, status = new PlayableCardStatus { anglerHooked = true } } };
        Game.Play(snapshots.ApplySlotState(state, Game.PlayerSlot(1)));
        PlayableCard wolf = Game.PlayerSlot(1).Card;
        Assert.Equal("Wolf", wolf.Info.name);
        Assert.Equal(mods, wolf.TemporaryMods);
        Assert.True(wolf.Status.anglerHooked && ((PixelCardAnimationController)wolf.Anim).expanded);

        Game.Place("Bat", Game.OpponentSlot(2));
        Game.Play(boss.QueueCard(CardLoader.GetCardByName("Stoat"), Game.OpponentSlot(3)));
        string output = Game.Play(boss.StartNewPhaseSequence());
        // Phase two removes the Bat and the queued Stoat and leaves a single hologram in opponent
        // slot 1.
        Assert.Equal(new[] { null, "Tree_Hologram", null, null }, Singleton<BoardManager>.Instance.opponentSlots.Select(s => s.Card?.Info.name));
        Assert.Empty(boss.Queue);
        Assert.Equal("PhotographerBossP2", boss.Blueprint.name);
        Assert.Contains("PhotographerPhase2", output);
        Assert.DoesNotContain("[original]", output);
    }

    [Fact]
    public void TheDroneCameraButtonTakesASnapshotAndItsAlternatePressRevertsToIt()
    {
        PhotographerBossOpponent boss = Game.Battle<PhotographerBossOpponent>(Opponent.Type.PhotographerBoss);
        PhotographerBattleSequencer sequencer = Game.Sequencer<PhotographerBattleSequencer>();
        Drone.showed1 = Drone.showed2 = false;
        Game.Place("Stoat", Game.PlayerSlot(0));
        Game.Loader.StartCoroutine(sequencer.DroneSequence());
        // A bounded run of 500 steps leaves the drone coroutine waiting on the camera button.
        Engine.Run(500);
        Assert.NotEmpty(Engine.running);
        GameObject camera = GameObject.Find("CameraSnapshotCapture");
        Assert.Equal("Camera", camera.GetComponentInChildren<PixelText>().text);
        GenericUIButton button = camera.GetComponent<GenericUIButton>();
        button.OnButtonDown(button);
        Engine.Run();
        Assert.Matches("(?s)PhotographerDroneTutorial1.*\\[snapshot\\] taken.*PhotographerDroneTutorial2", Game.Output.ToString());

        Game.Place("Wolf", Game.PlayerSlot(1));
        // The alternate press restores the snapshot taken while only the Stoat was on the board,
        // so the Wolf is removed.
        camera.GetComponent<Plugin.AlternateUIButton>().OnAlternateSelectStarted();
        Engine.Run();
        Assert.Equal(new[] { "Stoat", null, null, null }, Singleton<BoardManager>.Instance.playerSlots.Select(s => s.Card?.Info.name));

        // A second drone run ends within 500 steps, plays no tutorial dialogue and reuses the
        // single camera object.
        string output = Game.Play(sequencer.DroneSequence(), 500);
        Assert.Empty(Engine.running);
        Assert.Single(GameObject.all, go => go.name == "CameraSnapshotCapture");
        Assert.DoesNotContain("[dialogue]", output);
        Assert.DoesNotContain("[original]", Game.Output.ToString());
    }

    [Fact]
    public void CanvasIntroSetsTheSpeakerAndUpkeepsOfferRulesOnlyWhenDue()
    {
        // The scripted answers choose the triggers and effects for the rules made at later
        // upkeeps.
        CanvasBossOpponent boss = Game.Battle<CanvasBossOpponent>(Opponent.Type.CanvasBoss, "1\n0\n0\n1\n0\n1\n0\n");
        CanvasBattleSequencer sequencer = Game.Sequencer<CanvasBattleSequencer>();
        string output = Game.Play(boss.IntroSequence(null));
        Assert.Equal(DialogueSpeaker.Character.Fingers, Plugin.pixelcanvas.speaker.characterId);
        Assert.Equal(PixelBoardSpriteSetter.BoardTheme.Future, Singleton<PixelBoardSpriteSetter>.Instance.theme);
        Assert.Matches("(?s)CanvasPreIntro.*\\[theme\\] Future.*canvas layers ready", output);

        Singleton<TurnManager>.Instance.TurnNumber = 1;
        output = Game.Play(sequencer.OnUpkeep(true));
        // The first upkeep adds one rule: the Death trigger with effect 0.
        CompositeBattleRule first = sequencer.rulesHandler.Rules.Single();
        Assert.Equal((Trigger.Death, CompositeBattleRule.AVAILABLE_EFFECTS[0]), (first.trigger, first.effect));
        Assert.Matches("(?s)CanvasChooseRule1.*Fingers: Choose the trigger.*canvas layer 1.*Fingers: When A CARD DIES THE CARD GAINS 1 POWER.*CanvasChooseRule2", output);

        // With one life left, the first two upkeeps stay silent, the third asks for the third
        // rule, and the next is silent again.
        boss.NumLives = 1;
        Assert.DoesNotContain("[dialogue]", Game.Play(Game.All(sequencer.OnUpkeep(true), sequencer.OnUpkeep(true))));
        Assert.Contains("CanvasChooseThirdRule", Game.Play(sequencer.OnUpkeep(true)));
        Assert.DoesNotContain("[dialogue]", Game.Play(sequencer.OnUpkeep(true)));
        CompositeBattleRule third = sequencer.rulesHandler.Rules.Last();
        Assert.Equal((Trigger.SlotTargeted, CompositeBattleRule.AVAILABLE_EFFECTS[3]), (third.trigger, third.effect));
        Assert.True(sequencer.made3rdRule);
    }

    [Fact]
    public void CanvasPhaseTwoMakesARuleAndPutsBrokenBotsOppositePlayerCards()
    {
        CanvasBossOpponent boss = Game.Battle<CanvasBossOpponent>(Opponent.Type.CanvasBoss, "0\n0\n");
        Game.Place("Stoat", Game.PlayerSlot(2));
        Game.Place("Wolf", Game.OpponentSlot(0));
        string output = Game.Play(boss.StartNewPhaseSequence());
        // Phase two clears the Wolf and puts a BrokenBot only opposite the player's Stoat in slot
        // 2.
        Assert.Equal(new[] { null, null, "BrokenBot", null }, Singleton<BoardManager>.Instance.opponentSlots.Select(s => s.Card?.Info.name));
        Assert.Single(Game.Sequencer<CanvasBattleSequencer>().rulesHandler.Rules);
        Assert.Equal("CanvasBossPX", boss.Blueprint.name);
        Assert.Matches("(?s)act2arena\\] 1.*CanvasChooseRule1.*act2arena\\] 2.*act2arena\\] 5.*\\[blueprint\\] CanvasBossPX", output);
    }

    [Fact]
    public void RulesFireTheirEffectUntilTheThirtiethTriggerBreaksTheLoop()
    {
        Game.Battle<CanvasBossOpponent>(Opponent.Type.CanvasBoss);
        CompositeRuleTriggerHandler handler = Game.Sequencer<CanvasBattleSequencer>().rulesHandler;
        handler.AddRule(new CompositeBattleRule { trigger = Trigger.Death, effect = CompositeBattleRule.AVAILABLE_EFFECTS[0] });
        handler.AddRule(new CompositeBattleRule { trigger = Trigger.PlayCard, effect = CompositeBattleRule.AVAILABLE_EFFECTS[1] });
        // The second log line is the effect of the Death rule; the PlayCard rule does not fire on
        // this trigger.
        Assert.Equal("[effect] THE CARD GAINS 1 POWER", Game.Play(handler.ExecuteRulesWithTrigger(Trigger.Death, null)).Split('\n')[1]);
        Assert.Equal(1, handler.triggersThisTurn);
        // Setting the count to 29 makes the next trigger the 30th, which breaks the loop before
        // any effect runs.
        handler.triggersThisTurn = 29;
        string output = Game.Play(handler.ExecuteRulesWithTrigger(Trigger.Death, null));
        Assert.Contains("[rules] infinite loop broken", output);
        Assert.DoesNotContain("[effect]", output);
    }

    [Fact]
    public void TheAlternateButtonCallsItsHandlersOnPressAndReleaseUntilCleared()
    {
        Game.Battle<CanvasBossOpponent>(Opponent.Type.CanvasBoss);
        var button = new GameObject("Button").AddComponent<Plugin.AlternateUIButton>();
        var calls = new List<string>();
        button.OnButtonDown += b => calls.Add("down");
        button.OnButtonUp += b => calls.Add("up");
        // Press then release gives down and up. A cursor exit after a press also counts as a
        // release, but a second exit calls nothing.
        button.OnAlternateSelectStarted();
        button.OnAlternateSelectEnded();
        button.OnAlternateSelectStarted();
        button.CursorExit();
        button.CursorExit();
        Assert.Equal(new[] { "down", "up", "down", "up" }, calls);
        button.ClearDelegates();
        Assert.Null(button.OnButtonDown);
        Assert.Null(button.OnButtonUp);
    }
}
