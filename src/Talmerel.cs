/*
 * Adds a tower of back-to-back pixel-style battles to the overworld map and makes boss fights from
 * other acts run in the pixel game mode. Awake binds the config and applies the Harmony patch
 * classes. Most patches check SaveManager.saveFile.IsPart2: prefixes that return false, or
 * pass-through postfixes that return their own coroutine, replace the boss intros, phase changes
 * and mechanics with pixel-mode versions, while other saves keep the game's behaviour. Entering
 * the cloned tower zone starts RunTowerFloor, which asks for Normal or Golly mode, builds an
 * encounter, loads the battle scene and restarts itself after each win, while completedfloors
 * counts the floors. A Parse-backed leaderboard saves the GBC deck as text that
 * TunrDescriptionsIntoCards can parse back, and AlternateUIButton gives the photographer camera
 * button its alternate press.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pixelplacement;
using UnityEngine;
using GBC;
using DiskCardGame;
using DiskCardGame.CompositeRules;
using BepInEx.Configuration;
using Parse;
using Sirenix.OdinInspector;

namespace act2arena
{
    /// <summary>
    /// Entry point loaded by BepInEx. Awake binds the config, records the plugin location and
    /// logger, and applies every Harmony patch class in this assembly, so the nested patch classes
    /// only take effect after Awake has run.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        private const string PluginGuid = "talmerel.inscryption.act2arena";
        private const string PluginName = "act2arena";
        private const string PluginVersion = "1.0.0";
        /// <summary>
        /// Plugin-wide logger, set in Awake. Static helpers and patches log through it, so none of
        /// them may run before Awake.
        /// </summary>
        static BepInEx.Logging.ManualLogSource Log;
        

        /// <summary>
        /// Full path of the plugin DLL, taken from Info.Location in Awake. LoadTexture finds the
        /// artwork folder from it.
        /// </summary>
        static string Path;

        /// <summary>
        /// Number of floors entered in the current tower climb. The overworld player's Start
        /// postfix resets it to 0 and RunTowerFloor adds one at the start of each floor. The value
        /// feeds the floor announcement, every random seed in the tower and the turn-plan
        /// difficulty.
        /// </summary>
        public static int completedfloors;

        /// <summary>
        /// Reads a PNG from the Artwork folder next to the DLL and returns it as a point-filtered
        /// texture, so pixel art stays sharp when scaled. NameOfFile is given without its
        /// extension. ReadAllBytes throws if the file does not exist.
        /// </summary>
        public static Texture2D LoadTexture(string NameOfFile)
        {
            // The folder is found by swapping the DLL file name for "Artwork\": with Path ending
            // in plugins\act2arena.dll and NameOfFile "Act2Arena", the file read is
            // plugins\Artwork\Act2Arena.png.
            byte[] Image = System.IO.File.ReadAllBytes(Path.Replace("act2arena.dll", "Artwork\\") + NameOfFile + ".png");
            // The 2x2 size is only a starting size; LoadImage resizes the texture to the PNG's own
            // dimensions.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(Image);
            texture.filterMode = FilterMode.Point;
            return texture;
        }

        /// <summary>
        /// Deck text and nickname of the first leaderboard entry. Leaderboardtestinside fills it in
        /// once its query finishes, and it stays null until then.
        /// </summary>
        public static Tuple<string, string> previousgotdeck;

        /// <summary>
        /// Fetches the first object of the LeaderBoardOfAct2Arena class and stores its Deck and
        /// nickname fields in previousgotdeck. As an async void method it hands control back to the
        /// caller at the first await, so the caller cannot wait for previousgotdeck to be set.
        /// </summary>
        public static async void Leaderboardtestinside() {
            
                    ParseQuery<ParseObject> query = ParseObject.GetQuery("LeaderBoardOfAct2Arena");
                    ParseObject firstvalue = await query.FirstAsync();
                    previousgotdeck = new Tuple<string, string>(firstvalue["Deck"] as string, firstvalue["nickname"] as string);
        }

        /// <summary>
        /// Rebuilds a card list from the text SaveTheDeck writes. The entry "Card in a deck with id
        /// 1 is Squirrel it stats are 0/1 and its description is ..." yields a card named Squirrel
        /// with base attack 0 and base health 1. The description part is skipped and not used.
        /// </summary>
        public static List<CardInfo> TunrDescriptionsIntoCards(string descriptions)
        {
            List<CardInfo> realdeck = new List<CardInfo>();
            int index = 0;
            // Splitting on the entry prefix leaves an empty piece before the first entry, and
            // keeping only pieces longer than two characters drops it. Each kept piece starts with
            // its id, as in "1 is Squirrel it stats are 0/1 ...".
            foreach (string entry in descriptions.Split(new string[] { ("Card in a deck with id ") }, StringSplitOptions.None).ToList().FindAll(s => s.Length > 2))
            {
                Log.LogInfo(entry);
                // index counts kept pieces from 1 and is used as the expected id. Entries must
                // therefore appear in order with ids 1, 2, 3 and so on, the way SaveTheDeck
                // numbers them.
                index++;
                Log.LogInfo("1");
                // Removing "1 is " leaves "Squirrel it stats are ...". The name is taken up to the
                // first space, so card names are expected to contain no spaces.
                string Name = entry.Replace(index.ToString() + " is ", "").Split(new string[] { " " }, StringSplitOptions.None)[0];
                Log.LogInfo("2");
                // Removing the id, the name and " it stats are " leaves "0/1 and its description
                // is ...". The text before the first slash is the attack, 0 in this example.
                string attack = entry.Replace(index.ToString() + " is " + Name + " it stats are ", "").Split(new string[] { "/"}, StringSplitOptions.None)[0];
                // The text after the first slash, cut at " and its description is ", is the
                // health, 1 in this example. Slashes later in the description change neither
                // value, since only pieces 0 and 1 of the split are read.
                string health = entry.Replace(index.ToString() + " is " + Name + " it stats are ", "").Split(new string[] { "/" }, StringSplitOptions.None)[1]
                    .Split(new string[] { " and its description is " }, StringSplitOptions.None)[0];
                Log.LogInfo(health);
                Log.LogInfo(attack);
                Log.LogInfo("3");
                // A known card is copied from the loaded data by name, so the data keeps its own
                // stats. Unknown names get a bare CardInfo with only the name set. Either way the
                // parsed stats are written onto that object.
                CardInfo realcard = ScriptableObjectLoader<CardInfo>.AllData.Exists(info => info.name == Name) ? CardLoader.GetCardByName(Name) : null;
                Log.LogInfo("4");
                if (realcard == null)
                {
                    realcard = new CardInfo();
                    realcard.name = Name;
                    realcard.displayedName = Name;
                }
                Log.LogInfo("5");
                // int.Parse throws FormatException when the attack or health text is not a plain
                // integer. That ends the whole conversion, and no partial list is returned.
                realcard.baseAttack = int.Parse(attack);
                realcard.baseHealth = int.Parse(health);
                realdeck.Add(realcard);
            }
            return realdeck;
        }


        /// <summary>
        /// Builds the rules text that SaveTheDeck stores for a card: first the special stat icon's
        /// text, then one part per ability, with [creature] replaced by the card's name. A card
        /// with a stat icon and one ability gives "&lt;icon text&gt; \nAlso: &lt;ability text&gt;
        /// ". A card with no icon and no abilities gives an empty string.
        /// </summary>
        public static string CardDescription(CardInfo cardInfo, List<Ability> abilities)
        {
            string cardDescription = "";
            if (cardInfo.SpecialStatIcon != DiskCardGame.SpecialStatIcon.None)
            {
                StatIconInfo iconInfo = StatIconInfo.GetIconInfo(cardInfo.SpecialStatIcon);
                // Here the name is filled in before Localization.Translate runs, so the finished
                // sentence is what gets translated. Ability text below is taken already localized,
                // and the name is filled in afterwards.
                cardDescription += Localization.Translate(iconInfo.gbcDescription.Replace("[creature]", cardInfo.name) + " ");
            }
            for (int i = 0; i < abilities.Count; i++)
            {
                AbilityInfo info = AbilitiesUtil.GetInfo(abilities[i]);
                // A keyword ability listed first on a card with several abilities is written as
                // its rulebook name alone, with no trailing space and no Also prefix. For keyword
                // A followed by ability B the text is "A\nAlso: <B text> ".
                if (info.keywordAbility && abilities.Count > 1 && i == 0)
                {
                    cardDescription += Localization.Translate(info.rulebookName);
                }
                else
                {
                    // Every part after the first starts on a new line with "Also: ". The first
                    // part does too when stat icon text came before it.
                    if (i != 0 || cardInfo.SpecialStatIcon != DiskCardGame.SpecialStatIcon.None)
                    {
                        cardDescription = cardDescription + "\n" + Localization.Translate("Also: ");
                    }
                    cardDescription += info.LocalizedRulebookDescription.Replace("[creature]", cardInfo.name) + " ";
                }
            }
            return cardDescription;
        }

        /// <summary>
        /// Writes the player's GBC deck to the leaderboard as one text field, with one line per
        /// card in the form TunrDescriptionsIntoCards reads, and saves it under the fixed nickname
        /// ArenaPlayer. The lines use card.Attack and card.Health, so the stored numbers are the
        /// card's current stats rather than its base values.
        /// </summary>
        public static async void SaveTheDeck()
        {
            // Login is started with no callbacks and is not awaited, so the rest of this method
            // goes on without waiting for it to finish.
            Login();
            ParseObject gameScore = new ParseObject("LeaderBoardOfAct2Arena");
            string deck = "";
            int index = 0;
            foreach (CardInfo card in SaveManager.saveFile.gbcData.deck.Cards)
            {
                index++;
                // Example line: "Card in a deck with id 2 is Stoat it stats are 1/3 and its
                // description is ... \n". Ids count from 1 in deck order.
                deck += ("Card in a deck with id " + index + " is " + card.name + " it stats are " + card.Attack + "/" + card.Health + " and its description is " + CardDescription(card, card.abilities) + " \n");
            }
            gameScore["Deck"] = deck;
            gameScore["nickname"] = "ArenaPlayer";
            await gameScore.SaveAsync();
        }

        /// <summary>
        /// Sets up the Parse client for Unity, then logs in as a user named after the current tick
        /// count, and signs that user up if the login fails. SuccessCallback runs after a login or
        /// a sign-up succeeds. FailureCallback runs if the setup or the sign-up throws, and each
        /// failure is written to the Unity log. Callers get control back at the first await, so
        /// results arrive only through the callbacks.
        /// </summary>
        public static async void Login(Action SuccessCallback = null, Action FailureCallback = null)
        {
            // Environment.TickCount is the number of milliseconds since the system started, so
            // calls made at different moments use different user names.
            string nickname = Environment.TickCount.ToString();
            try
            {
                // The platform must be set before ParseClient.Initialize runs. If either step
                // throws, the method reports failure and stops.
                ParseTargetPlatform.CurrentPlatform = new ParseUnityPlatform();
                ParseClient.Initialize(new ParseClient.Configuration
                {
                    ApplicationID = "YOUR_PARSE_APPLICATION_ID",
                    Key = "YOUR_PARSE_CLIENT_KEY",
                    ServerURI = "https://parseapi.back4app.com/"
                });
            }
            catch (Exception error)
            {
                Debug.Log(error);
                FailureCallback?.Invoke();
                return;
            }

            try
            {
                // A failed login, whatever the reason, falls through to creating a new account
                // with the same name and password.
                await ParseUser.LogInAsync(nickname, "password");
            }
            catch (Exception error)
            {
                Debug.Log(error);
                try
                {
                    ParseUser user = new ParseUser()
                    {
                        Username = nickname,
                        Password = "password"
                    };

                    await user.SignUpAsync();
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    FailureCallback?.Invoke();
                    return;
                }
            }
            // Reached after either a successful login or a successful sign-up.
            SuccessCallback?.Invoke();
        }

        #region config
        /// <summary>
        /// Config flag read by Normal tower mode. When it is false, opponents only use cards among
        /// the first 235 entries of the loaded card data. When it is true, cards loaded after them
        /// are allowed too.
        /// </summary>
        public static ConfigEntry<bool> keepmoded;

        #endregion




        /// <summary>
        /// Values at or above max become max - 1. For example, Clamp(7, 5) and Clamp(5, 5) are 4.
        /// </summary>
        public static int Clamp(int value, int max)
        {
            if (value >= max)
            {
                return (max - 1);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Runs once when BepInEx loads the plugin. The config entry, Path and Log are all set
        /// before PatchAll, so every patch can rely on them.
        /// </summary>
        void Awake()
        {
            keepmoded = Config.Bind("Keep modded cards", "smc", false, "Wll modded cards spawn in a tower");
            Path = Info.Location;
            Log = Logger;

            var harmony = new Harmony(PluginGuid);
            // Applies every class in this assembly that carries a HarmonyPatch attribute, using
            // the plugin's GUID as the Harmony id.
            harmony.PatchAll();
        }


        /// <summary>
        /// In pixel mode, a Part 1 boss losing a life only shakes the pixel scales and updates the
        /// pixel boss skull. Returning false skips the game's LifeLostSequence, which still runs
        /// unchanged in other modes.
        /// </summary>
        [HarmonyPatch(typeof(Part1BossOpponent), "LifeLostSequence")]
        public class nopixeltopixel1
        {
            public static bool Prefix(ref Part1BossOpponent __instance)
            {
                if (SaveManager.saveFile.IsPart2)
                {
                    (Singleton<LifeManager>.Instance.Scales as PixelScales).Shake();
                    Singleton<PixelBossSkull>.Instance.ShowLives(__instance.NumLives);
                    return false;
                }
                else
                    return true;
            }
        }



        /// <summary>
        /// Skips the Part 1 boss outro entirely in pixel mode.
        /// </summary>
        [HarmonyPatch(typeof(Part1BossOpponent), "OutroSequence")]
        public class nopixeltopixel7
        {

            public static bool Prefix(ref Part1BossOpponent __instance)
            {
                if (SaveManager.saveFile.IsPart2)
                {
                    return false;
                }
                else
                    return true;
                
            }

        }


        /// <summary>
        /// Skips the Part 1 boss glitch sequence in pixel mode.
        /// </summary>
        [HarmonyPatch(typeof(Part1BossOpponent), "GrizzlyGlitchSequence")]
        public class nopixeltopixel6
        {

            public static bool Prefix(ref Part1BossOpponent __instance)
            {
                if (SaveManager.saveFile.IsPart2)
                {
                    return false;
                }
                else
                    return true;

            }

        }

        /// <summary>
        /// Part 3 boss effect cleanup does nothing in pixel mode.
        /// </summary>
        [HarmonyPatch(typeof(Part3BossOpponent), "CleanupBossEffects")]
        public class nopixeltopixel2
        {
            /// <summary>
            /// When a postfix's return type and first parameter both match the patched method's
            /// IEnumerator return, Harmony treats it as a pass-through: enumerator is the coroutine
            /// the game's method returned, and whatever this method returns is used in its place.
            /// Iterator bodies only run when iterated, so breaking without yielding enumerator
            /// means none of the game's steps run. Every IEnumerator postfix below follows this
            /// pattern.
            /// </summary>
            public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, Part3BossOpponent __instance)
            {
                if (SaveManager.saveFile.IsPart2)
                {
                    yield break;
                }
                // Outside pixel mode the game's coroutine is yielded, so it runs as if it were
                // unpatched.
                yield return enumerator;
            }
        }


        /// <summary>
        /// In pixel mode a defeated Part 3 boss only plays its post-defeat dialogue in the pixel
        /// text box, spoken by the Fingers speaker.
        /// </summary>
        [HarmonyPatch(typeof(Part3BossOpponent), "BossDefeatedSequence")]
        public class nopixeltopixel3
        {
            public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, Part3BossOpponent __instance)
            {
                if (SaveManager.saveFile.IsPart2)
                {
                    DialogueSpeaker speaker = Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers);
                    yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent(__instance.PostDefeatedDialogueId, TextBox.Style.Tech, speaker, null, TextBox.ScreenPosition.Middle, true);
                    yield break;
                }
                yield return enumerator;
                
            }
        }

        /// <summary>
        /// Pixel-mode Part 3 boss intro: the pre-intro dialogue, then the boss's music loop, then
        /// straight into StartBattleSequence.
        /// </summary>
        [HarmonyPatch(typeof(Part3BossOpponent), "IntroSequence")]
        public class nopixeltopixel4
        {
            public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, Part3BossOpponent __instance)
            {
                if (SaveManager.saveFile.IsPart2)
                {
                    DialogueSpeaker speaker = Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers);
					yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent(__instance.PreIntroDialogueId, TextBox.Style.Tech, speaker, null, TextBox.ScreenPosition.Middle, true);
					__instance.StartMainAudioLoop(__instance.BossLoopID);
					// StartBattleSequence is called on the boss instance itself, so for the
					// Telegrapher and Photographer bosses the StartBattleSequence patches further
					// down run here.
					yield return __instance.StartBattleSequence();
                    yield break;
                }
                yield return enumerator;

            }
        }


        /// <summary>
        /// Skips the Part 1 boss intro in pixel mode.
        /// </summary>
        [HarmonyPatch(typeof(Part1BossOpponent), "IntroSequence")]
        public class nopixeltopixel5
        {
            public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, Part1BossOpponent __instance)
            {
                if (SaveManager.saveFile.IsPart2)
                {
                    yield break;
                }
                yield return enumerator;

            }
        }

        /// <summary>
        /// Groups the patches that make the trapper trader fight work in pixel mode: the intro, the
        /// phase change into a pelt trading phase, the trading phase itself, and the steel trap.
        /// </summary>
        public class pixeltrappertrader
        {

            [HarmonyPatch(typeof(TrapperTraderBossOpponent), "IntroSequence")]
            public class nopixeltrappertradertopixel1
            {
                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TrapperTraderBossOpponent __instance, EncounterData encounter)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
                        // The current loops fade over 0.75 seconds. The wait of the same length
                        // lets the fade finish before the ambient loop starts on channel 1 at a
                        // quarter of full volume.
                        AudioController.Instance.FadeOutLoop(0.75f, Array.Empty<int>());
                        yield return new WaitForSeconds(0.75f);
                        AudioController.Instance.SetLoopAndPlay("boss_trappertrader_ambient", 1, true, true);
                        AudioController.Instance.SetLoopVolume(0.25f, 0f, 1, true);
                        yield return new WaitForSeconds(0.75f);
                        yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TrapperTraderPreIntro", TextBox.Style.Nature,
                            Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Nikola), null, TextBox.ScreenPosition.Middle, true);
                        yield return new WaitForSeconds(0.15f);
                        // The base music starts on channel 0, between the pre-intro and intro
                        // dialogues.
                        AudioController.Instance.SetLoopAndPlay("boss_trappertrader_base", 0, true, true);
                        yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TrapperTraderIntro", TextBox.Style.Nature, 
                            Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Nikola), null, TextBox.ScreenPosition.Middle, true);
                        AudioController.Instance.PlaySound2D("trapper_knives_enter", MixerGroup.TableObjectsSFX, 
                            0.75f, 0.1f, null, null, null, null, false);
                        yield return new WaitForSeconds(1.25f);
                        yield break;
                    }
                    yield return enumerator;

                }
            }


            /// <summary>
            /// Pixel-mode phase change. The boss's turn plan and board are cleared and played pelts
            /// are returned. After two dialogues, a TradeCardsForPelts behaviour is created and its
            /// trade phase is run.
            /// </summary>
            [HarmonyPatch(typeof(TrapperTraderBossOpponent), "StartNewPhaseSequence")]
            public class nopixeltrappertradertopixel2
            {
                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TrapperTraderBossOpponent __instance)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
                        yield return new WaitForSeconds(0.25f);
                        // TurnPlan is cleared first, so no cards planned for later turns get
                        // played once the board has been emptied.
                        __instance.TurnPlan.Clear();
                        yield return __instance.ClearBoardAndReturnPlayedPelts();
                        yield return new WaitForSeconds(0.5f);
                        yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TrapperTraderPrePhase2",
                            TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Nikola), 
                            null, TextBox.ScreenPosition.Middle, true);
                        yield return new WaitForSeconds(0.1f);
                        yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TrapperTraderPhase2", 
                            TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(
                            DialogueSpeaker.Character.Playful), null, TextBox.ScreenPosition.Middle, 
                            true);
                        Singleton<ViewManager>.Instance.SwitchToView(View.BoardCentered, false, false);
                        // The behaviour is stored on the boss, so the trade phase below runs on
                        // that same instance.
                        __instance.tradeForPelts = __instance.InstantiateBossBehaviour<TradeCardsForPelts>();
                        yield return new WaitForSeconds(1.5f);
                        // Going by the parameter names in the TradePhase patch below, this asks
                        // for 4 queue cards and 4 board cards, with cost tier 3 for the queue and
                        // cost tier 2 for the board, plus the pre-trade and post-trade dialogue
                        // ids.
                        yield return __instance.tradeForPelts.TradePhase(4, 4, 3, 2, "TrapperTraderPreTrade", "TrapperTraderPostTrade");
                        yield break;
                    }
                    yield return enumerator;
                }
            }



            /// <summary>
            /// TradeCardsForPelts setup is skipped in pixel mode; the TradePhase patch below does
            /// its own setup.
            /// </summary>
            [HarmonyPatch(typeof(TradeCardsForPelts), "Initialize")]
            public class nopixeltrappertradertopixel3
            {
                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TradeCardsForPelts __instance)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
                        yield break;
                    }
                    yield return enumerator;
                }
            }


            /// <summary>
            /// Pixel-mode steel trap. When the trap card dies, any card facing it is killed with
            /// the trap card as the killer, and then CreateDrawnCard and LearnAbility run. If
            /// nothing stands opposite, the trap dies with no effect.
            /// </summary>
            [HarmonyPatch(typeof(SteelTrap), "OnDie")]
            public class nopixeltrappertradertopixel5
            {
                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, SteelTrap __instance, bool wasSacrifice, PlayableCard killer)

                {
                    if (SaveManager.saveFile.IsPart2)
                    {
                         
                        // opposingSlot is the slot across the board from the trap's own slot.
                        if (__instance.Card.Slot.opposingSlot.Card != null)
                        {
                               yield return  __instance.PreSuccessfulTriggerSequence();
							   yield return  new WaitForSeconds(0.25f);
							   yield return  __instance.Card.Slot.opposingSlot.Card.Die(false, __instance.Card, true);
							   yield return  new WaitForSeconds(0.5f);
							   yield return  __instance.CreateDrawnCard();
                               yield return  __instance.LearnAbility(0.5f);
						}
                        yield break;
                    }
                    yield return enumerator;
                }
            }



            /// <summary>
            /// Pixel-mode trade phase. The player gets one wolf pelt, the boss's generated cards go
            /// onto its board and into its queue with their costs shown, and every opponent board
            /// card and queued card becomes clickable through OnTradableSelected. Trading lasts
            /// while the player holds a pelt and any opponent card or queued card remains. After
            /// that the click handlers are removed, costs are hidden again and playing cards is
            /// unlocked.
            /// </summary>
            [HarmonyPatch(typeof(TradeCardsForPelts), "TradePhase")]

            public class nopixeltrappertradertopixel4
            {
                
                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TradeCardsForPelts __instance, int numQueueCards, int numOpponentSlotCards, int queueCostTier, int opponentSlotCostTier, string preTradeDialogueId, string postTradeDialogueId)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
                        Singleton<ViewManager>.Instance.SwitchToView(View.Default, false, false);
                        // The player starts trading with exactly one PeltWolf added to the hand.
                        yield return Singleton<CardSpawner>.Instance.SpawnCardToHand(CardLoader.GetCardByName("PeltWolf"), 0.25f);
                        yield return new WaitForSeconds(0.75f);

                        foreach (CardSlot cardSlot in Singleton<BoardManager>.Instance.OpponentSlotsCopy)
                        {
                            if (cardSlot.Card != null)
                            {
                                // Costs on cards already on the opponent's board and in its queue
                                // are shown for the trade, and hidden again at the end.
                                cardSlot.Card.RenderInfo.hiddenCost = false;
                                cardSlot.Card.RenderCard();
                            }
                        }
                        foreach (PlayableCard playableCard in Singleton<TurnManager>.Instance.Opponent.Queue)
                        {
                            playableCard.RenderInfo.hiddenCost = false;
                            playableCard.RenderCard();
                        }
                        // Playing cards stays locked for the whole trade, so a pelt can only be
                        // spent by trading. The lock is lifted just before the costs are hidden
                        // again.
                        Singleton<PlayerHand>.Instance.PlayingLocked = true;
                        yield return new WaitForSeconds(0.25f);
                        // The seed is the save's current seed plus 100 per turn; a save seed of
                        // 5000 on turn 3 gives 5300. Every random pick below increments it, so no
                        // two picks share a seed.
                        int randomSeed = SaveManager.SaveFile.GetCurrentRandomSeed() + Singleton<TurnManager>.Instance.TurnNumber * 100;
                        List<CardInfo> cardInfos = __instance.GenerateTradeCards(numQueueCards, numOpponentSlotCards, queueCostTier, opponentSlotCostTier, randomSeed);
						// Board cards take the first numOpponentSlotCards entries of cardInfos,
						// and queue cards take the ones after them. queueIndex below adds that offset.
						for (int i = 0; i < numOpponentSlotCards; i++)
						{
							List<CardSlot> list = Singleton<BoardManager>.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => x.Card == null);
							if (list.Count > 0)
							{
								// A random slot is chosen from those still empty. If every
								// opponent slot is full, the card for this index is skipped.
								CardSlot slot = list[SeededRandom.Range(0, list.Count, randomSeed++)];
								if (slot.Card == null && i < cardInfos.Count)
								{
									// CreateCardInSlot runs on its own coroutine, and this loop
									// only waits until the slot holds the card. That way the cost
									// can be shown as soon as the card exists, instead of after
									// the whole placement finishes.
									__instance.StartCoroutine(Singleton<BoardManager>.Instance.CreateCardInSlot(cardInfos[i], slot, 0.1f, false));
									yield return new WaitUntil(() => slot.Card != null);
									slot.Card.RenderInfo.hiddenCost = false;
									slot.Card.RenderCard();
									yield return new WaitForSeconds(0.1f);
								}
							}
						}							
                        for (int i = 0; i < numQueueCards; i++)
						{
							// Queue targets are slots with nothing queued yet, whether or not a
							// board card already sits in them.
							List<CardSlot> list2 = Singleton<BoardManager>.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => !Singleton<TurnManager>.Instance.Opponent.QueuedSlots.Contains(x));
							int queueIndex = i + numOpponentSlotCards;
							if (list2.Count > 0 && queueIndex < cardInfos.Count)
							{
								CardSlot slot2 = list2[SeededRandom.Range(0, list2.Count, randomSeed++)];
								yield return Singleton<TurnManager>.Instance.Opponent.QueueCard(cardInfos[queueIndex], slot2, true, false, true);
								// QueueCard yields no card reference, so the queued card is looked
								// up again by its queued slot in order to show its cost.
								PlayableCard queuedCard = Singleton<TurnManager>.Instance.Opponent.Queue.Find((PlayableCard x) => x.QueuedSlot == slot2);
								queuedCard.RenderInfo.hiddenCost = false;
								queuedCard.RenderCard();
								yield return new WaitForSeconds(0.1f);
							}
						}
						yield return new WaitForSeconds(0.15f);
						if (!string.IsNullOrEmpty(preTradeDialogueId))
						{
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent(preTradeDialogueId,
								TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Playful),
								null, TextBox.ScreenPosition.Middle, true);
						}
						yield return new WaitForSeconds(0.05f);
						foreach (CardSlot slot in Singleton<BoardManager>.Instance.OpponentSlotsCopy)
						{
							if (slot.Card != null)
							{
								// foreach gives each iteration its own slot variable, so each
								// handler trades for the card in its own slot. slot.Card is read
								// when the click happens, not when the handler is added.
								slot.CursorSelectStarted += delegate (MainInputInteractable i)
										{
												__instance.OnTradableSelected(slot, slot.Card);
										};
								slot.HighlightCursorType = CursorType.Use;
							}
						}
						foreach (PlayableCard card in Singleton<TurnManager>.Instance.Opponent.Queue)
						{
							// Queue slot objects are matched to board slots by position: the
							// queued card's slot index in OpponentSlotsCopy picks the queue slot
							// at the same index in OpponentQueueSlots.
							HighlightedInteractable slot = Singleton<BoardManager>.Instance.OpponentQueueSlots[Singleton<BoardManager>.Instance.OpponentSlotsCopy.IndexOf(card.QueuedSlot)];
							slot.CursorSelectStarted += delegate (MainInputInteractable i)
									{
										// The card handed to OnTradableSelected is read from a
										// CardSlot component on the queue slot's object, at click
										// time.
										__instance.OnTradableSelected(slot, slot.gameObject.GetComponent<CardSlot>().Card);
									};
                            slot.HighlightCursorType = CursorType.Use;
						}
						// The hint stays on screen until the player dismisses it. Only then is the
						// camera unlocked, so the player can look around while trading.
						yield return Singleton<TextBox>.Instance.ShowUntilInput("Trade for what you can, but know this: the rest will stay and fight for me.", TextBox.Style.Nature,
							Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Playful), TextBox.ScreenPosition.Middle, 0f, true);
						Singleton<ViewManager>.Instance.Controller.LockState = ViewLockState.Unlocked;
						// WaitWhile keeps waiting while its condition is true, which here means a
						// pelt is in hand and at least one opponent board card or queued card is
						// left. With one pelt and two opponent cards, spending the pelt ends the
						// wait even though a card remains. Trading away every card ends it even if
						// pelts are left over.
						yield return new WaitWhile(delegate
						{
							if (__instance.PeltInHand())
							{
                                    return Singleton<BoardManager>.Instance.OpponentSlotsCopy.Exists((CardSlot x) => x.Card != null) || Singleton<TurnManager>.Instance.Opponent.Queue.Count > 0;
							}
							return false;
						});
						// Trade handlers are removed from all opponent slots and queue slots, not
						// only the ones that received them, and each cursor goes back to the
						// default.
						foreach (CardSlot cardSlot in Singleton<BoardManager>.Instance.OpponentSlotsCopy)
						{
							cardSlot.ClearDelegates();
							cardSlot.HighlightCursorType = CursorType.Default;
						}
						foreach (HighlightedInteractable queueSlot in Singleton<BoardManager>.Instance.OpponentQueueSlots)
						{
							queueSlot.ClearDelegates();
							queueSlot.HighlightCursorType = CursorType.Default;
						}
						yield return new WaitForSeconds(0.75f);
						if (!string.IsNullOrEmpty(postTradeDialogueId))
						{
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent(postTradeDialogueId,
								TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Playful),
								null, TextBox.ScreenPosition.Middle, true);
						}
						yield return new WaitForSeconds(0.15f);
						Singleton<PlayerHand>.Instance.PlayingLocked = false;
						yield return new WaitForSeconds(0.5f);
						// Costs are hidden again on every card still on the opponent's board or in
						// its queue.
						foreach (CardSlot cardSlot in Singleton<BoardManager>.Instance.OpponentSlotsCopy)
						{
							if (cardSlot.Card != null)
							{
								cardSlot.Card.RenderInfo.hiddenCost = true;
								cardSlot.Card.RenderCard();
							}
						}
						foreach (PlayableCard queuedCard in Singleton<TurnManager>.Instance.Opponent.Queue)
						{
							if (queuedCard != null)
							{
								queuedCard.RenderInfo.hiddenCost = true;
								queuedCard.RenderCard();
							}
						}
						yield break;

					}
                    yield return enumerator;
                }
			}
		}
			





        /// <summary>
        /// Patches that run the telegrapher boss in pixel mode: battle start with a network login,
        /// phase two with a card the player builds, receiving a card over the network, and queueing
        /// friend cards.
        /// </summary>
        public class pixelgolly
        {


            [HarmonyPatch(typeof(TelegrapherBossOpponent), "StartBattleSequence")]

            public class nopixelgollytopixel2
            {

                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TelegrapherBossOpponent __instance)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
                        
                        // Two loops start together: channel 0 at volume 0.2 and channel 2 muted at
                        // 0. The second layer is then ready to fade in later without a restart.
                        AudioController.Instance.SetLoopAndPlay("part3_boss_golly", 0, true, true);
						AudioController.Instance.SetLoopVolumeImmediate(0.2f, 0);
						AudioController.Instance.SetLoopAndPlay("part3_boss_golly_b", 2, true, true);
						AudioController.Instance.SetLoopVolumeImmediate(0f, 2);
						yield return new WaitForSeconds(1f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherIntro",
							TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
							null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.1f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherConnectStart",
							TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
							null, TextBox.ScreenPosition.Middle, true);
						bool loginConcluded = false;
						bool loginSuccess = false;
						// Login reports only through its two callbacks, which set these flags. The
						// coroutine polls the flags because it cannot await the call.
						NetworkManager.Login(delegate
						{
							loginConcluded = true;
							loginSuccess = true;
						}, delegate
						{
							loginConcluded = true;
						});
						yield return new WaitForSeconds(1.5f);
						// startTime is taken after the fixed 1.5 second wait, so the whole wait
						// lasts at most about 8.5 seconds. A login still running after that counts
						// as failed, because loginSuccess is still false.
						float startTime = Time.time;
						yield return new WaitUntil(() => loginConcluded || Time.time - startTime > 7f);
						yield return new WaitForSeconds(0.1f);
						if (loginSuccess)
						{
							yield return new WaitForSeconds(0.5f);
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherConnectSuccess",
								TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
								null, TextBox.ScreenPosition.Middle, true);
						}
						else
						{
							yield return new WaitForSeconds(0.5f);
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherConnectFailure",
								TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
								null, TextBox.ScreenPosition.Middle, true);
						}
						yield return new WaitForSeconds(0.1f);
						// Both outcomes continue the same way from here; the result only decides
						// which dialogue plays.
						yield return __instance.PlayMole();
						yield return new WaitForSeconds(0.25f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherPlayMole", 
							TextBox.Style.Tech, 
							Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
							null, TextBox.ScreenPosition.Middle, true);
						yield break;
                    }
                    yield return enumerator;
                }
            }


            /// <summary>
            /// Pixel-mode phase two. The phase-two friend card plan is shifted to begin at the
            /// current turn, the queue and board are cleared, and the boss's card is sent. Unless
            /// the boss has surrendered, new cards are then queued and the mole is played.
            /// </summary>
            [HarmonyPatch(typeof(TelegrapherBossOpponent), "StartNewPhaseSequence")]

            public class nopixelgollytopixel7
            {

                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TelegrapherBossOpponent __instance)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
						// QueueNewCards reads the plan at index TurnNumber, so the plan is copied
						// in starting at the current turn. With TurnNumber 5 and a three-entry
						// plan, the array has 8 entries: 0 to 4 stay 0, and 5, 6 and 7 hold the
						// plan.
						__instance.adjustedFriendCardsPlanP2 = new int[Singleton<TurnManager>.Instance.TurnNumber + __instance.FRIEND_CARDS_PLAN_P2.Length];
						for (int i = 0; i < __instance.FRIEND_CARDS_PLAN_P2.Length; i++)
						{
							__instance.adjustedFriendCardsPlanP2[Singleton<TurnManager>.Instance.TurnNumber + i] = __instance.FRIEND_CARDS_PLAN_P2[i];
						}
						yield return new WaitForSeconds(0.1f);
						yield return __instance.ClearQueue();
						yield return Singleton<BoardManager>.Instance.ClearBoard();
						// The board has just been cleared, so the gem counts are recomputed.
						Singleton<ResourcesManager>.Instance.ForceGemsUpdate();
						yield return __instance.SendCardSequence();
						// Surrendered can change during SendCardSequence, so it is only checked
						// after that sequence ends.
						if (!__instance.Surrendered)
						{
							yield return __instance.QueueNewCards(true, true);
							yield return __instance.PlayMole();
						}
						yield break;
                    }
                    yield return enumerator;
                }
            }

            /// <summary>
            /// The second patch on StartNewPhaseSequence is the player's card-building step. It runs
            /// the first patch's sequence before its own, so both postfixes run in the order Harmony
            /// applies them.
            /// </summary>
            [HarmonyPatch(typeof(TelegrapherBossOpponent), "StartNewPhaseSequence")]
            public class nopixelgollytopixel8
            {
                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TelegrapherBossOpponent __instance)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
                        yield return enumerator;
                        yield return new WaitForSeconds(0.1f);
						__instance.SetLoopTrack(true, 2f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherSendCard1", 
							TextBox.Style.Tech, 
							Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
							null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.1f);
						// The card is built as a modification that is later added to
						// !BUILDACARD_BASE. The health adjustment starts at 1, and the health step
						// below never takes it under 1.
						BuildACardInfo cardInfo = new BuildACardInfo();
						cardInfo.mod = new CardModificationInfo();
						cardInfo.mod.healthAdjustment = 1;
                        int cost = 0;
                        int power;
                        bool costchosen = false;
                        while (!costchosen)
                        {
                            // The point budget is 6, plus the chosen cost, minus the mod's current
                            // power level as given by GetPowerLevel, and it is shown to the player
                            // with each prompt. It is computed once per prompt, so the Add checks
                            // inside the handler compare against the value that was shown.
                            power = 6+cost - cardInfo.mod.GetPowerLevel();
                            yield return Singleton<TextBox>.Instance.ShowUntilInput("Choose the cost."+
                            "Current energy cost is "+cost+"."+ "Current amount of points is: " + power, 
                            TextBox.Style.Tech, 
                            Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
                            TextBox.ScreenPosition.Middle, 0f, true, false, 
                            new TextBox.Prompt("Choose this cost", "Add\\Lower", delegate(int i)
                            {
                                // Button 0 keeps the shown cost and ends the loop. Button 1 raises
                                // the cost by one and wraps from 6 back to 0, so repeated presses
                                // go 0, 1, ..., 6, 0. The cost is only written to the mod once it
                                // is chosen.
                                if (i == 0)
                                {
                                    cardInfo.mod.energyCostAdjustment = cost;
                                    costchosen = true;
                                }
                                if (i == 1)
                                {
                                    if (cost != 6)
                                    {
                                        cost++;
                                    }
                                    else
                                    {
                                        cost = 0;
                                    }
                                }
                            }), true, Emotion.Neutral);
                        }
                        
                        bool attackchosen = false;
                        while (!attackchosen)
                        {
                            power = 6+cost - cardInfo.mod.GetPowerLevel();
                            yield return Singleton<TextBox>.Instance.ShowUntilInput("Choose the attack." +
                            "Current attack value is " + cardInfo.mod.attackAdjustment + "." + "Current amount of points is: " + power,
                            TextBox.Style.Tech,
                            Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers),
                            TextBox.ScreenPosition.Middle, 0f, true, false,
                            new TextBox.Prompt("Choose this attack value", "Add\\Lower", delegate (int i)
                            {
                                if (i == 0)
                                {
                                    attackchosen = true;
                                }
                                if (i == 1)
                                {
                                    // Attack goes up by one while it is below 4 and the shown
                                    // budget is above 1; otherwise the press resets it to 0.
                                    // Unlike cost, the adjustment is written to the mod at once,
                                    // so the next budget already reflects it.
                                    if (cardInfo.mod.attackAdjustment != 4 && power > 1)
                                    {
                                        cardInfo.mod.attackAdjustment++;
                                    }
                                    else
                                    {
                                        cardInfo.mod.attackAdjustment = 0;
                                    }
                                }
                            }), true, Emotion.Neutral);
                        }

                        bool healthchosen = false;
                        while (!healthchosen)
                        {
                            power = 6 + cost - cardInfo.mod.GetPowerLevel();
                            yield return Singleton<TextBox>.Instance.ShowUntilInput("Choose the health." +
                            "Current health value is " + cardInfo.mod.healthAdjustment + "." + "Current amount of points is: " + power,
                            TextBox.Style.Tech,
                            Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers),
                            TextBox.ScreenPosition.Middle, 0f, true, false,
                            new TextBox.Prompt("Choose this health value", "Add\\Lower", delegate (int i)
                            {
                                if (i == 0)
                                {
                                    healthchosen = true;
                                }
                                if (i == 1)
                                {
                                    // Health goes up while it is below 4 and the shown budget is
                                    // above 0; otherwise it resets to 1, its starting value.
                                    if (cardInfo.mod.healthAdjustment != 4 && power>0)
                                    {
                                        cardInfo.mod.healthAdjustment++;
                                    }
                                    else
                                    {
                                        cardInfo.mod.healthAdjustment = 1;
                                    }
                                }
                            }), true, Emotion.Neutral);
                        }

                        // The keyboard handler is added to the boss object and limits the name to
                        // 25 characters.
                        KeyboardInputHandler keyboardinput = __instance.gameObject.AddComponent<KeyboardInputHandler>();
                        keyboardinput.maxInputLength = 25;
						while (!keyboardinput.EnteredInput)
						{
							// Each pass shows the text typed so far and waits for input before
							// EnteredInput is checked again.
							if (cardInfo.mod.nameReplacement != keyboardinput.KeyboardInput)
							{
								Singleton<TextBox>.Instance.text.SetText("Choose the name. Current name is "+keyboardinput.KeyboardInput, false);
								yield return Singleton<TextBox>.Instance.ShowUntilInput("Choose the name. Current name is " + keyboardinput.KeyboardInput,
								TextBox.Style.Tech,
								Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers),
								TextBox.ScreenPosition.Middle, 0f);
							}
						}
                        // The typed text becomes the card's name only after the input has been
                        // confirmed.
                        cardInfo.mod.nameReplacement = keyboardinput.KeyboardInput;



                        yield return new WaitUntil(() => cardInfo!= null);
						yield return new WaitForSeconds(0.5f);
						// The player's mod is added to the Mods of the card fetched by name, so
						// the chosen cost, stats and name show on that card.
						CardInfo card = CardLoader.GetCardByName("!BUILDACARD_BASE");
						card.Mods.Add(cardInfo.mod);
						yield return new WaitForSeconds(0.5f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherSendCard2",
							TextBox.Style.Tech, 
							Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
							null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(1f);
						AudioController.Instance.PlaySound2D("holomap_encounter_select", MixerGroup.TableObjectsSFX,
							1f, 0f, null, null, null, null, false);
						// Even after the failure dialogue, the built card is spawned into the
						// player's hand below.
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherSendCardFailure",
							TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers)
							, null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.1f);
						yield return Singleton<CardSpawner>.Instance.SpawnCardToHand(card, 0.25f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherSendCardGain", 
							TextBox.Style.Tech, 
							Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), null, 
							TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.1f);
						yield break;
					}
                    yield return enumerator;
                }
            }


            /// <summary>
            /// Pixel-mode receiving of a card through NetworkManager.ReceiveTeleCard. The request
            /// runs while dialogue plays. The player gets the received card, or a Mummy_Telegrapher
            /// if the request fails or times out.
            /// </summary>
            [HarmonyPatch(typeof(TelegrapherBattleSequencer), "ReceiveTeleCardSequence")]
            public class nopixelgollytopixel3
            {
               

                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TelegrapherBattleSequencer __instance)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
                        bool requestComplete = false;
                        BuildACardInfo info = null;
						// The success callback stores the card id on the sequencer and keeps the
						// build data locally. Both callbacks mark the request complete.
						NetworkManager.ReceiveTeleCard(delegate (string id, BuildACardInfo b)
						{
							__instance.teleCardId = id;
							info = b;
							requestComplete = true;
						}, delegate
						{
							requestComplete = true;
						});
						__instance.Telegrapher.SetLoopTrack(true, 2f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherReceiveCardAttempt", 
							TextBox.Style.Tech, 
							Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), null, 
							TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(2f);
						// Unscaled time is used, so the 10 second limit counts real time even if
						// the game's time scale changes. The limit starts only after the dialogue
						// and a 2 second wait.
						float startTime = Time.unscaledTime;
						yield return new WaitUntil(() => requestComplete || Time.unscaledTime > startTime + 10f);
						// info stays null both on failure and on timeout, so both cases take the
						// Mummy path.
						if (info != null)
						{
							__instance.teleCardInfo = info.ToCardInfo();
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherReceiveCardSuccess1", 
								TextBox.Style.Tech, 
								Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), null, 
								TextBox.ScreenPosition.Middle, true);
							yield return Singleton<CardSpawner>.Instance.SpawnCardToHand(__instance.teleCardInfo, 0.25f);
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherReceiveCardSuccess2", 
								TextBox.Style.Tech, 
								Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
								null, TextBox.ScreenPosition.Middle, true);
							yield return new WaitForSeconds(0.25f);
						}
						else
						{
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherReceiveCardFailure",
								TextBox.Style.Tech, 
								Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers)
								, null, TextBox.ScreenPosition.Middle, true);
							yield return new WaitForSeconds(0.5f);
							yield return Singleton<CardSpawner>.Instance.SpawnCardToHand(CardLoader.GetCardByName("Mummy_Telegrapher"), 0.25f);
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherReceiveCardMummy", 
								TextBox.Style.Tech, 
								Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers), 
								null, TextBox.ScreenPosition.Middle, true);
							yield return new WaitForSeconds(0.25f);
						}
						__instance.Telegrapher.SetLoopTrack(false, 2f);
						// receivedCard is set whichever card was given.
						__instance.receivedCard = true;
                        yield break;
                    }
                    yield return enumerator;
                }
            }



            /// <summary>
            /// Pixel-mode friend card queueing. On each turn the plan gives how many cards to
            /// queue, and each one is a zero-cost card from FriendCardCreator placed in a random
            /// free slot.
            /// </summary>
            [HarmonyPatch(typeof(TelegrapherBossOpponent), "QueueNewCards")]
            public class nopixelgollytopixel1
            {

                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, TelegrapherBossOpponent __instance, bool doTween, bool changeView)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {
						// The two friend-card tutorial lines play only on turn 1, and only while
						// the mechanic is not yet learned. The second line also needs at least one
						// card to have been queued.
						if (Singleton<TurnManager>.Instance.TurnNumber == 1 && !DiskCardGame.ProgressionData.LearnedMechanic(MechanicsConcept.TelegrapherFriendCards))
						{
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherFriendCards1",
								TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers),
								null, TextBox.ScreenPosition.Middle, true);
						}
						bool changedBoard = false;
						// Candidate slots are the empty ones and the ones holding a non-pelt card,
						// so pelt slots are never queued into.
						List<CardSlot> slotsToQueue = Singleton<BoardManager>.Instance.OpponentSlotsCopy.FindAll((CardSlot x) =>
							x.Card == null || (x.Card != null && !x.Card.Info.HasTrait(Trait.Pelt)));
						// Slots that already have a queued card are removed, so no slot gets two.
						slotsToQueue.RemoveAll((CardSlot x) => __instance.Queue.Exists((PlayableCard y) => y.QueuedSlot == x));
						int numCardsToQueue = 0;
						// More than one life means phase one, with its fixed plan. Otherwise the
						// plan shifted by the phase-two patch above is used.
						int[] array = (__instance.NumLives > 1) ? __instance.FRIEND_CARDS_PLAN_P1 : __instance.adjustedFriendCardsPlanP2;
						// Turns past the end of the plan queue nothing.
						if (Singleton<TurnManager>.Instance.TurnNumber < array.Length)
						{
							numCardsToQueue = array[Singleton<TurnManager>.Instance.TurnNumber];
						}
						int i = 0;
						while (i < numCardsToQueue)
						{
							if (slotsToQueue.Count > 0)
							{
								// Stat points grow by 2.5 per turn up to turn 5 and are rounded
								// with Mathf.RoundToInt, which rounds halves to the even number.
								// Turn 0 gives 2, turn 1 gives 5, turn 2 gives 8 (from 7.5), turn
								// 3 gives 10, turn 4 gives 12 (from 12.5), and turn 5 onward gives
								// 15.
								int statPoints = Mathf.RoundToInt(Mathf.Min(6, Singleton<TurnManager>.Instance.TurnNumber + 1) * 2.5f);
								// Slot choice uses Unity's global random rather than a seeded one,
								// so it does not repeat for the same turn.
								CardSlot slot = slotsToQueue[UnityEngine.Random.Range(0, slotsToQueue.Count)];
								CardInfo cardInfo = FriendCardCreator.NextFriendToCard(statPoints);
								if (cardInfo != null)
								{
									// Every cost is cleared, so friend cards cost the boss nothing
									// to queue.
									cardInfo.energyCost = 0;
									cardInfo.cost = 0;
									cardInfo.bonesCost = 0;
									cardInfo.gemsCost = new List<GemType>();
									yield return __instance.QueueCard(cardInfo, slot, doTween, changeView, true);
									changedBoard = true;
									// A used slot is removed from the candidates. Once the
									// candidates run out, the remaining iterations queue nothing.
									// A null card from FriendCardCreator also uses up an iteration
									// without queueing anything.
									slotsToQueue.Remove(slot);
								}
								slot = null;

							}
							i++;
						}
						if (changedBoard)
						{
							if (Singleton<TurnManager>.Instance.TurnNumber == 1 && !DiskCardGame.ProgressionData.LearnedMechanic(MechanicsConcept.TelegrapherFriendCards))
							{
								yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("TelegrapherFriendCards2",
									TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers),
									null, TextBox.ScreenPosition.Middle, true);
							}
							yield return new WaitForSeconds(0.5f);
						}
						yield break;
                    }
                    yield return enumerator;
                }

            }
        }


        /// <summary>
        /// Patches for the prospector boss in pixel mode: the intro, the phase change, the
        /// strike-gold sequence, the pickaxe slam, and the battle sequencer's messages.
        /// </summary>
        public class pixelprospector
        {



			[HarmonyPatch(typeof(ProspectorBossOpponent), "IntroSequence")]
			public class nopixelprospectortopixel1
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, ProspectorBossOpponent __instance, EncounterData encounter)
				{
					if (SaveManager.saveFile.IsPart2)
					{

                        AudioController.Instance.FadeOutLoop(0.75f, Array.Empty<int>());
						AudioController.Instance.SetLoopAndPlay("boss_prospector_base", 0, true, true);
						AudioController.Instance.SetLoopAndPlay("boss_prospector_ambient", 1, true, true);
						AudioController.Instance.PlaySound2D("prospector_trees_enter", MixerGroup.TableObjectsSFX, 0.2f, 0f, null, null, null, null, false);
						yield return new WaitForSeconds(0.25f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("ProspectorPreIntro", 
							TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leif),
							null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.15f);
						// The PickAxeSlam behaviour is created here and stored on the boss.
						// StrikeGoldSequence uses it later, so the intro must have run before any
						// gold strike.
						__instance.pickAxeSlam = __instance.InstantiateBossBehaviour<PickAxeSlam>();
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("ProspectorIntro", 
							TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leif),
							null, TextBox.ScreenPosition.Middle, true);
						yield break;
                    }
                    yield return enumerator;
                }
            }



			/// <summary>
			/// Pixel-mode phase two strikes gold first, then clears the queue and switches to the
			/// ProspectorBossP2 blueprint.
			/// </summary>
			[HarmonyPatch(typeof(ProspectorBossOpponent), "StartNewPhaseSequence")]
			public class nopixelprospectortopixel5
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, ProspectorBossOpponent __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{                      
						yield return __instance.StrikeGoldSequence();
						yield return __instance.ClearQueue();
						yield return __instance.ReplaceBlueprint("ProspectorBossP2");
						yield break;
                    }
                    yield return enumerator;
                }
            }



			/// <summary>
			/// In pixel mode, each time a slot is targeted for attack the gold line is shown and
			/// bloodhoundMessageShown is set on the sequencer.
			/// </summary>
			[HarmonyPatch(typeof(ProspectorBattleSequencer), "OnSlotTargetedForAttack")]
			public class nopixelprospectortopixel7
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, ProspectorBattleSequencer __instance, CardSlot slot, PlayableCard attacker)
				{
					if (SaveManager.saveFile.IsPart2)
					{

						__instance.bloodhoundMessageShown = true;
						// The text box runs on its own coroutine, so this sequence ends after 0.75
						// seconds without waiting for the player to dismiss the line.
						__instance.StartCoroutine(Singleton<TextBox>.Instance.ShowUntilInput("THAR'S GOLD IN THEM CARDS!", TextBox.Style.Nature,
							Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leif),
							TextBox.ScreenPosition.Middle, 0f, true));
						yield return new WaitForSeconds(0.75f);
						yield break;
                    }
                    yield return enumerator;
                }
            }



			/// <summary>
			/// In pixel mode, each call to OnOtherCardDie sets muleMessageShown and plays the
			/// mule-killed dialogue.
			/// </summary>
			[HarmonyPatch(typeof(ProspectorBattleSequencer), "OnOtherCardDie")]
			public class nopixelprospectortopixel8
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, ProspectorBattleSequencer __instance, PlayableCard card, CardSlot deathSlot, bool fromCombat, PlayableCard killer)
				{
					if (SaveManager.saveFile.IsPart2)
					{

						__instance.muleMessageShown = true;
						yield return new WaitForSeconds(0.1f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("ProspectorMuleKilled",
							TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leif),
							null, TextBox.ScreenPosition.Middle, true);
						yield break;
                    }
                    yield return enumerator;
                }
            }



			/// <summary>
			/// Pixel-mode gold strike. If the player has any cards on the board, each one is struck
			/// with the pickaxe and the prospector cheers; with an empty board he complains
			/// instead. The gold itself comes from the StrikeCardSlot patch below.
			/// </summary>
			[HarmonyPatch(typeof(ProspectorBossOpponent), "StrikeGoldSequence")]
			public class nopixelprospectortopixel6
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, ProspectorBossOpponent __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{

						// Occupied slots are counted first, only to choose between the two
						// outcomes.
						int occupiedSlots = 0;
						foreach (CardSlot cardSlot in Singleton<BoardManager>.Instance.PlayerSlotsCopy)
						{
							if (cardSlot.Card != null)
							{
								occupiedSlots++;
							}
						}
						if (occupiedSlots > 0)
						{
							yield return Singleton<TextBox>.Instance.ShowUntilInput("THAR'S GOLD IN THEM CARDS!",
								TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leif),
								TextBox.ScreenPosition.Middle, 0f, true);
							foreach (CardSlot cardSlot in Singleton<BoardManager>.Instance.PlayerSlotsCopy)
							{
								if (cardSlot.Card != null)
								{
									yield return __instance.pickAxeSlam.StrikeCardSlot(cardSlot);
									// The view is locked again after each strike.
									Singleton<ViewManager>.Instance.Controller.LockState = ViewLockState.Locked;
								}
							}
							yield return new WaitForSeconds(0.1f);
							yield return Singleton<TextBox>.Instance.ShowUntilInput("G-G-GOLD! I'VE STRUCK GOLD!",
								TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leif),
								TextBox.ScreenPosition.Middle, 0f, true);
						}
						else
						{
							yield return new WaitForSeconds(0.5f);
							yield return Singleton<TextBox>.Instance.ShowUntilInput("N-... NO GOLD?",
								TextBox.Style.Nature, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leif),
								TextBox.ScreenPosition.Middle, 0f, true);
						}
					}
					else yield return enumerator;
				}
            }




			/// <summary>
			/// PickAxeSlam setup is skipped in pixel mode.
			/// </summary>
			[HarmonyPatch(typeof(PickAxeSlam), "Initialize")]
			public class nopixelprospectortopixel2
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, PickAxeSlam __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						yield break;
					}
					yield return enumerator;
				}
			}




			/// <summary>
			/// Pixel-mode strike: plays the hit sound at the slot, kills the card there, and puts a
			/// GoldNugget in the slot if it ends up empty.
			/// </summary>
			[HarmonyPatch(typeof(PickAxeSlam), "StrikeCardSlot")]
			public class nopixelprospectortopixel3
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, PickAxeSlam __instance, CardSlot slot)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						AudioController.Instance.PlaySound3D("metal_object_hit#1", MixerGroup.TableObjectsSFX, 
							slot.transform.position, 1f, 0f, new AudioParams.Pitch(AudioParams.Pitch.Variation.Small), 
							null, null, null, false);
						if (slot.Card != null)
						{
							yield return slot.Card.Die(false, null, true);
							// The slot is checked again after Die, because the card may not have
							// left it. Only a slot that was emptied gets a nugget.
							if (slot.Card == null)
							{
								yield return new WaitForSeconds(0.25f);
								yield return Singleton<BoardManager>.Instance.CreateCardInSlot(CardLoader.GetCardByName("GoldNugget"), slot, 0.1f, true);
							}
						}
						yield break;
                    }
                    yield return enumerator;
                }
            }




			/// <summary>
			/// PickAxeSlam cleanup is skipped in pixel mode.
			/// </summary>
			[HarmonyPatch(typeof(PickAxeSlam), "CleanUp")]
			public class nopixelprospectortopixel4
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, PickAxeSlam __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						yield break;
					}
					yield return enumerator;

                }
            }
        }




        /// <summary>
        /// Patches for the photographer boss in pixel mode: battle start, snapshot capture and
        /// restore, the phase change, and the drone camera button.
        /// </summary>
        public class pixelphotographer
        {





			/// <summary>
			/// The pixel-mode battle start only plays the intro dialogue.
			/// </summary>
			[HarmonyPatch(typeof(PhotographerBossOpponent), "StartBattleSequence")]
			public class nopixelphotographertopixel1
			{

				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, PhotographerBossOpponent __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						yield return new WaitForSeconds(1f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("PhotographerIntro", 
							TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers),
							null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.2f);
						yield break;
                    }
                    yield return enumerator;
                }
            }




			/// <summary>
			/// Capturing a snapshot texture is skipped in pixel mode, so no image is made.
			/// </summary>
			[HarmonyPatch(typeof(PhotographerSnapshotManager), "CaptureSnapshotTexture")]
			public class nopixelphotographertopixel4
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, PhotographerSnapshotManager __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						yield break;
					}
					yield return enumerator;
				}
            }



			/// <summary>
			/// Pixel-mode restore of one saved slot. The saved card is created in the slot with no
			/// delay, then its saved temporary mods and status are put back on it.
			/// </summary>
			[HarmonyPatch(typeof(PhotographerSnapshotManager), "ApplySlotState")]
			public class nopixelphotographertopixel5
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, PhotographerSnapshotManager __instance, BoardState.SlotState slotState, CardSlot slot)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						// The card is recreated from the saved CardInfo alone, so its mods and
						// status have to be applied afterwards.
						yield return Singleton<BoardManager>.Instance.CreateCardInSlot(slotState.card.info, slot, 0f, false);
						PlayableCard card = slot.Card;
						(card.Anim as PixelCardAnimationController).ShowExpanded();
						// The saved mods are copied into a new List, so later changes to the
						// card's list do not alter the snapshot's list.
						card.TemporaryMods = new List<CardModificationInfo>(slotState.card.temporaryMods);
						card.Status = new PlayableCardStatus(slotState.card.status);
						card.OnStatsChanged();
						// Gem resources are recomputed after the restore.
						Singleton<ResourcesManager>.Instance.ForceGemsUpdate();
						yield break;
					}
					yield return enumerator;
				}
            }





			/// <summary>
			/// Pixel-mode phase two. The board and queue are cleared, then a Tree_Hologram is
			/// placed in the opponent slot facing each occupied player slot, before the
			/// PhotographerBossP2 blueprint takes over.
			/// </summary>
			[HarmonyPatch(typeof(PhotographerBossOpponent), "StartNewPhaseSequence")]
			public class nopixelphotographertopixel7
			{

				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, PhotographerBossOpponent __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{

						yield return __instance.ClearBoard();
						yield return __instance.ClearQueue();
						yield return new WaitForSeconds(0.25f);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("PhotographerPhase2", 
							TextBox.Style.Tech, 
							Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers)
							, null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.1f);
						foreach (CardSlot cardSlot in Singleton<BoardManager>.Instance.PlayerSlotsCopy)
						{
							if (cardSlot.Card != null)
							{
								yield return Singleton<BoardManager>.Instance.CreateCardInSlot(
									CardLoader.GetCardByName("Tree_Hologram"), cardSlot.opposingSlot, 0.1f, true);
							}
						}
						yield return __instance.ReplaceBlueprint("PhotographerBossP2");
						yield return new WaitForSeconds(0.25f);
                    }
                    else
					{
                        yield return enumerator;
                    }
                }
            }




			/// <summary>
			/// Pixel-mode drone sequence that sets up a Camera button on the GBC UI. Pressing it
			/// takes a board snapshot, and the alternate press restores the current snapshot. The
			/// first time, the sequence waits for a press and shows both tutorial dialogues; later
			/// sequences only set up the button.
			/// </summary>
			[HarmonyPatch(typeof(PhotographerBattleSequencer), "DroneSequence")]
			public class nopixelphotographertopixel2
			{
				/// <summary>
				/// showed1 and showed2 are static and nothing here resets them, so each tutorial
				/// line plays once per game session, across battles.
				/// </summary>
				public static bool showed1;
				public static bool showed2;
                public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, PhotographerBattleSequencer __instance)
                {
                    if (SaveManager.saveFile.IsPart2)
                    {

                        yield return new WaitForSeconds(0.2f);
                        if (!showed1)
						{
							yield return new WaitForSeconds(0.5f);
							showed1 = true;
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("PhotographerDroneTutorial1",
								TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers),
								null, TextBox.ScreenPosition.Middle, true);
						}
						yield return new WaitForSeconds(0.5f);
						GameObject ui;
						// The camera button is reused by name when it already exists, so later
						// drone sequences do not add another button. Its handlers are set, not
						// added, so one press takes one snapshot for this sequencer.
						if (!GameObject.Find("CameraSnapshotCapture"))
						{
							ui = UnityEngine.Object.Instantiate<GameObject>(ResourceBank.Get<GameObject>(
								"Prefabs/gbcui/WideTextButton"), GBCUIManager.Instance.transform);
						}
						else ui = GameObject.Find("CameraSnapshotCapture");
						AlternateUIButton altbutton; 
						if (ui.GetComponent<AlternateUIButton>()==null)
						{
							altbutton = ui.AddComponent<AlternateUIButton>();
						}
						else
						{
							altbutton = ui.GetComponent<AlternateUIButton>();
						}
						
                        // The alternate press restores the board to the snapshot stored as
                        // currentSnapshot.
                        altbutton.OnButtonDown = delegate(AlternateUIButton uiButton)
						{
                            __instance.snapshotManager.RevertToBoardSnapshot(__instance.snapshotManager.currentSnapshot);
						};
						GenericUIButton button = ui.GetComponent<GenericUIButton>();
						// Setting a component's name renames its GameObject, which is how later
						// sequences find the button by name.
						button.name = "CameraSnapshotCapture";
						ui.transform.position = new Vector3(-1.88f, -1f, 0f);
						ui.transform.localScale = new Vector3(1f, 4f, 1f);
						ui.GetComponentInChildren<PixelText>().SetText("Camera", false);
						bool pressed = false;
						// This handler sets pressed, which the WaitUntil below reads. Assigning
						// OnButtonDown replaces any handler left from an earlier sequence.
						button.OnButtonDown = delegate (GenericUIButton uiButton)
						{
							pressed = true;
							__instance.snapshotManager.TakeSnapshot(PhotographerSnapshotManager.SnapshotSubject.Board);
						};
						// The music is lowered to 0.05 while waiting for the first press and
						// raised back to 0.2 afterwards.
						AudioController.Instance.SetLoopVolume(0.05f, 0.5f, 0, false);
						// Only the first sequence waits for a press; later ones go straight on.
						if (!showed2) yield return new WaitUntil(() => pressed);
						AudioController.Instance.SetLoopVolume(0.2f, 0.5f, 0, false);
						yield return new WaitForEndOfFrame();
						yield return new WaitForSeconds(0.05f);
						
						if (!showed2)
						{
							showed2 = true;
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("PhotographerDroneTutorial2",
							TextBox.Style.Tech, Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers),
							null, TextBox.ScreenPosition.Middle, true);
						}
						yield return new WaitForSeconds(0.1f);
						yield break;
                    }
                    yield return enumerator;

                }


			}





		}



        /// <summary>
        /// Patches for the angler boss in pixel mode: the intro, plus aiming, targeting, teaching,
        /// pulling, setup and cancelling of the fish hook.
        /// </summary>
        public class pixelangler
        {



			[HarmonyPatch(typeof(AnglerBossOpponent), "IntroSequence")]
			public class nopixelanglertopixel1
			{

				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, AnglerBossOpponent __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						AudioController.Instance.FadeOutLoop(0.75f, Array.Empty<int>());
						yield return new WaitForSeconds(0.75f);
						DialogueSpeaker speaker = Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Bailiff);

						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("AnglerPreIntro", TextBox.Style.Nature, speaker,
							null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.15f);
						AudioController.Instance.SetLoopAndPlay("boss_angler_base", 0, true, true);
						AudioController.Instance.SetLoopAndPlay("boss_angler_ambient", 1, true, true);
						AudioController.Instance.SetLoopVolume(0.25f, 4f, 1, true);
						yield return new WaitForSeconds(1.5f);
						// The FishHookGrab behaviour is created but not stored. The
						// SetHookTargetSlot prefix finds it later with FindObjectOfType.
						__instance.InstantiateBossBehaviour<FishHookGrab>();
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("AnglerIntro", TextBox.Style.Nature, speaker,
							null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.25f);
						AudioController.Instance.PlaySound2D("angler_fish_enter", MixerGroup.TableObjectsSFX, 0.35f, 0f, null, null, null, null, false);
						yield return new WaitForSeconds(0.5f);
						yield break;
                    }
                    yield return enumerator;
                }
            }




			/// <summary>
			/// Pixel-mode aim: marks the hook as aiming and targets the slot, with short pauses
			/// before and after.
			/// </summary>
			[HarmonyPatch(typeof(FishHookGrab), "AimHook")]
			public class nopixelanglertopixel2
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, FishHookGrab __instance, CardSlot slot)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						__instance.AimingHook = true;
						yield return new WaitForSeconds(0.15f);
						__instance.SetHookTargetSlot(slot);
						yield return new WaitForSeconds(0.35f);
						yield break;
                    }
                    yield return enumerator;
                }
            }





			/// <summary>
			/// Replaces target selection in pixel mode. The previous target card is unmarked, the
			/// new slot is stored, and its card, if any, is marked for sacrifice. Passing null
			/// clears the target and removes the marking.
			/// </summary>
			[HarmonyPatch(typeof(FishHookGrab), "SetHookTargetSlot")]
			public class nopixelanglertopixel3
			{
				public static bool Prefix(CardSlot slot)
				{

                    // The prefix receives no instance, so the hook object is searched for in the
                    // scene; with more than one FishHookGrab, FindObjectOfType returns whichever
                    // it finds first. The search runs before the mode check, so it happens in
                    // every mode.
                    FishHookGrab fishHookGrab = UnityEngine.Object.FindObjectOfType<FishHookGrab>();
                    if (SaveManager.saveFile.IsPart2)
					{
						if (fishHookGrab.hookTargetCard != null)
						{
							(fishHookGrab.hookTargetCard.Anim as PixelCardAnimationController).SetMarkedForSacrifice(false);
						}
						fishHookGrab.hookTargetSlot = slot;
						fishHookGrab.hookTargetCard = null;
						// hookTargetCard stays null when the slot is null or empty.
						if (fishHookGrab.hookTargetSlot != null && fishHookGrab.hookTargetSlot.Card != null)
						{
							fishHookGrab.hookTargetCard = fishHookGrab.hookTargetSlot.Card;
							(fishHookGrab.hookTargetCard.Anim as PixelCardAnimationController).SetMarkedForSacrifice(true);
						}
						return false;
					}
					else {return true; }

				}
			}




			/// <summary>
			/// Pixel-mode teaching: the given dialogue plays only while the fish hook mechanic is
			/// not yet learned.
			/// </summary>
			[HarmonyPatch(typeof(FishHookGrab), "TeachMechanicSequence")]
			public class nopixelanglertopixel4
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, FishHookGrab __instance, string dialogueId)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						DialogueSpeaker speaker = Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Bailiff);
						if (!ProgressionData.LearnedMechanic(MechanicsConcept.FishHook))
						{
							yield return new WaitForSeconds(0.15f);
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent(dialogueId, TextBox.Style.Nature, speaker,
								null, TextBox.ScreenPosition.Middle, true);
						}
						yield break;
                    }
                    yield return enumerator;
                }
            }





			/// <summary>
			/// Pixel-mode pull. The hooked player card becomes an opponent card and moves to the
			/// slot facing it. Nothing happens if the target slot is unset or empty.
			/// </summary>
			[HarmonyPatch(typeof(FishHookGrab), "PullHook")]
			public class nopixelanglertopixel5
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, FishHookGrab __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						if (__instance.hookTargetSlot != null && __instance.hookTargetSlot.Card != null)
						{
							// Any card already in the opposing slot is sent back to the opponent's
							// queue first, so the destination slot is free.
							if (__instance.hookTargetSlot.opposingSlot.Card != null)
							{
								yield return Singleton<TurnManager>.Instance.Opponent.ReturnCardToQueue(__instance.hookTargetSlot.opposingSlot.Card, 0.25f);
							}
							if (__instance.hookTargetSlot.Card.Status != null)
							{
								__instance.hookTargetSlot.Card.Status.anglerHooked = true;
							}
							// SetIsOpponentCard, together with the 180 degree turn on the z axis,
							// makes the card belong to the opponent's side and face that way.
							__instance.hookTargetSlot.Card.SetIsOpponentCard(true);
							Transform transform = __instance.hookTargetSlot.Card.transform;
							transform.eulerAngles += new Vector3(0f, 0f, -180f);
							// The slot is kept in a local because SetHookTargetSlot(null) clears
							// hookTargetSlot. That call also removes the sacrifice marking,
							// through the prefix above.
							CardSlot cardSlot = __instance.hookTargetSlot;
							__instance.SetHookTargetSlot(null);
							// The card is reached through the kept slot, which still holds it
							// until AssignCardToSlot moves it to the opposing slot.
							yield return Singleton<PixelBoardManager>.Instance.AssignCardToSlot(cardSlot.Card, cardSlot.opposingSlot, 0.25f, null, true);
							yield return new WaitForSeconds(0.25f);
							yield return new WaitForSeconds(0.4f);
							__instance.AimingHook = false;
							yield return __instance.TeachMechanicSequence("TeachFishHookPull");
							// The mechanic counts as learned after the second successful grab: at
							// numGrabs 1 it stays unlearned, and at 2 it is set.
							__instance.numGrabs++;
							if (__instance.numGrabs > 1)
							{
								ProgressionData.SetMechanicLearned(MechanicsConcept.FishHook);
							}
						}
						yield break;
                    }
                    yield return enumerator;
                }


				
			/// <summary>
			/// FishHookGrab setup is skipped in pixel mode.
			/// </summary>
			[HarmonyPatch(typeof(FishHookGrab), "Initialize")]
			public class nopixelanglertopixel6
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, FishHookGrab __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						yield break;
					}
					yield return enumerator;
                }
            }



			/// <summary>
			/// Pixel-mode cancel: stops aiming and clears the target, which also unmarks any marked
			/// card.
			/// </summary>
			[HarmonyPatch(typeof(FishHookGrab), "CancelHook")]
			public class nopixelanglertopixel7
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, FishHookGrab __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						__instance.AimingHook = false;
						__instance.SetHookTargetSlot(null);
						yield break;
                    }
                    yield return enumerator;
                }
            }
        }
	}



		/// <summary>
		/// Patches for the canvas boss in pixel mode: the intro, rule creation, the phase change,
		/// the upkeep rule prompts, and rule execution.
		/// </summary>
		public class pixelcanvas
        {
			/// <summary>
			/// Speaker shared by the canvas patches and set in the intro patch. The other patches
			/// use it as it stands, so they rely on the intro having run first.
			/// </summary>
			public static GBC.DialogueSpeaker speaker;
			[HarmonyPatch(typeof(CanvasBossOpponent), "IntroSequence")]
			public class nopixelcanvastopixel1
			{
				/// <summary>
				/// Pixel-mode intro: stores the speaker, plays the pre-intro dialogue, switches the
				/// board to the future theme, and sets up the boss's audio sources.
				/// </summary>
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, CanvasBossOpponent __instance, EncounterData encounter)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						speaker = Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Fingers);
						yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent(__instance.PreIntroDialogueId, TextBox.Style.Tech, speaker, null, TextBox.ScreenPosition.Middle, true);
						yield return new WaitForSeconds(0.1f);
						Singleton<PixelBoardSpriteSetter>.Instance.SetSpritesForTheme(PixelBoardSpriteSetter.BoardTheme.Future);
						__instance.InitializeAudioSources();
						yield break;
                    }
                    yield return enumerator;
                }
            }






			/// <summary>
			/// Pixel-mode phase-two rule: the choose-rule dialogue plays, then the player builds a
			/// rule through CreateRuleSequence.
			/// </summary>
			[HarmonyPatch(typeof(CanvasBattleSequencer), "CreatePhase2Rule")]
				public class nopixelcanvastopixel4
				{
					public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, CanvasBattleSequencer __instance)
					{
						if (SaveManager.saveFile.IsPart2)
						{
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("CanvasChooseRule1", TextBox.Style.Tech, speaker, null, TextBox.ScreenPosition.Middle, true);
							yield return __instance.CreateRuleSequence();
							yield break;
                        }
                        yield return enumerator;
                    }
                }




				/// <summary>
				/// Pixel-mode phase two. A new rule comes first; then the board and queue are
				/// cleared and a BrokenBot is placed facing each occupied player slot, before the
				/// CanvasBossPX blueprint takes over. The logged numbers 1 to 5 show how far the
				/// sequence got.
				/// </summary>
				[HarmonyPatch(typeof(CanvasBossOpponent), "StartNewPhaseSequence")]
				public class nopixelcanvastopixel5
				{
					public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, CanvasBossOpponent __instance)
					{
						if (SaveManager.saveFile.IsPart2)
						{
							int i = 1;
							Plugin.Log.LogInfo(i);
							i++;
						// CreatePhase2Rule is called on the battle's special sequencer, so the
						// patched CreatePhase2Rule above runs here.
						yield return (Singleton<TurnManager>.Instance.SpecialSequencer as CanvasBattleSequencer).CreatePhase2Rule();
							Plugin.Log.LogInfo(i);
							i++;
							yield return new WaitForSeconds(0.15f);
							yield return __instance.ClearBoard();
							Plugin.Log.LogInfo(i);
							i++;
							yield return __instance.ClearQueue();
							Plugin.Log.LogInfo(i);
							i++;
							foreach (CardSlot cardSlot in Singleton<BoardManager>.Instance.PlayerSlotsCopy)
							{
								if (cardSlot.Card != null)
								{
									yield return Singleton<BoardManager>.Instance.CreateCardInSlot(CardLoader.GetCardByName("BrokenBot"), cardSlot.opposingSlot, 0.1f, true);
								}
							}
							Plugin.Log.LogInfo(i);
							i++;
							yield return __instance.ReplaceBlueprint("CanvasBossPX");
							yield return new WaitForSeconds(1f);
							
                    }
                    else
						{
                            yield return enumerator;
                    }
                }
            }




			/// <summary>
			/// Pixel-mode rule building. The player picks a trigger and then an effect by
			/// scrolling, the rule is added to the rules handler, and a sentence summarising it is
			/// shown.
			/// </summary>
			[HarmonyPatch(typeof(CanvasBattleSequencer), "CreateRuleSequence")]
			public class nopixelcanvastopixel3
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, CanvasBattleSequencer __instance)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						yield return new WaitForSeconds(0.1f);

						__instance.currentRule = new DiskCardGame.CompositeRules.CompositeBattleRule();
						TextBox rulesscreen = Singleton<TextBox>.Instance;
						__instance.currentRule = new DiskCardGame.CompositeRules.CompositeBattleRule();
                        // The shown trigger starts at the first available trigger. Each Scroll
                        // press asks the rule to step its trigger with DecrementTrigger, given the
                        // rules already in play, and the shown value is then read back from the
                        // rule.
                        Trigger currenttrigger = CompositeBattleRule.AVAILABLE_TRIGGERS[0];
                        bool triggerchosen = false;
                        while (!triggerchosen)
                        {
							yield return rulesscreen.ShowUntilInput("Choose the trigger. Current one is: " + currenttrigger,
							TextBox.Style.Tech, speaker, TextBox.ScreenPosition.Middle, 0f, true, false,
							new TextBox.Prompt("Choose this trigger", "Scroll", delegate (int i)
							{
								if (i == 0)
								{
									__instance.currentRule.trigger = currenttrigger;
									triggerchosen = true;
								}
								if (i == 1)
								{
									__instance.currentRule.DecrementTrigger(__instance.rulesHandler.Rules);
									currenttrigger = __instance.currentRule.trigger;
								}
							}), true, Emotion.Neutral);
						}




						// Effects are chosen the same way, starting from the first available
						// effect.
						Effect currenteffect = CompositeBattleRule.AVAILABLE_EFFECTS[0];
						bool effectchosen = false;
						while (!effectchosen)
						{
							yield return rulesscreen.ShowUntilInput("Choose the effect. Current one is: " + currenteffect.Description,
							TextBox.Style.Tech, speaker, TextBox.ScreenPosition.Middle, 0f, true, false,
							new TextBox.Prompt("Choose this effect", "Scroll", delegate (int i)
							{
								if (i == 0)
								{
									__instance.currentRule.effect = currenteffect;
									effectchosen = true;
								}
								if (i == 1)
								{
									__instance.currentRule.DecrementEffect(__instance.rulesHandler.Rules);
									currenteffect = __instance.currentRule.effect;
								}
							}), true, Emotion.Neutral);
						}
						// Waits until the chosen trigger and effect form a valid rule.
						yield return new WaitUntil(() => __instance.currentRule.IsValid());
						// The audio layer uses the rule count of the handler held before the next
						// line replaces it; with no rules yet, layer 1 fades in.
						__instance.CanvasBoss.FadeInAudioLayer(__instance.rulesHandler.NumRules + 1);
						__instance.rulesHandler = GameObject.FindObjectOfType<DiskCardGame.CompositeRuleTriggerHandler>();
						// The handler is looked up in the scene and the rule is added to it.
						// ExecuteRulesWithTrigger reads its rules from that handler.
						__instance.rulesHandler.AddRule(__instance.currentRule);
						yield return new WaitForSeconds(0.25f);

						string sourceText = "";
						// Only four triggers have a phrase; any other trigger leaves sourceText
						// empty. Example: Death with an effect described as X shows "When A CARD
						// DIES X".
						switch (__instance.currentRule.trigger)
						{
							case Trigger.TurnStart:
								sourceText = Localization.Translate("YOUR TURN STARTS");
								break;
							case Trigger.PlayCard:
								sourceText = Localization.Translate("YOU PLAY A CARD");
								break;
							case Trigger.SlotTargeted:
								sourceText = Localization.Translate("A CARD IS ATTACKED");
								break;
							case Trigger.Death:
								sourceText = Localization.Translate("A CARD DIES");
								break;
						}
						yield return rulesscreen.ShowUntilInput("When " + sourceText + " " + __instance.currentRule.effect.Description,
							TextBox.Style.Tech, speaker, TextBox.ScreenPosition.Middle, 0f, true, false,
							null, true, Emotion.Neutral);
						yield break;
                    }
                    yield return enumerator;
                }
            }




			/// <summary>
			/// Pixel-mode upkeep. It prompts for the first rule when the boss is at two lives with
			/// no rules yet, and for a third rule on the third upkeep after the boss drops to one
			/// life.
			/// </summary>
			[HarmonyPatch(typeof(CanvasBattleSequencer), "OnUpkeep")]
			public class nopixelcanvastopixel2
			{
				public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, CanvasBattleSequencer __instance, bool playerUpkeep)
				{
					if (SaveManager.saveFile.IsPart2)
					{
						// TurnNumber above 0 keeps this prompt off the opening upkeep.
						if (Singleton<TurnManager>.Instance.TurnNumber > 0 && Singleton<TurnManager>.Instance.Opponent.NumLives == 2 && __instance.rulesHandler.NumRules == 0)
						{
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("CanvasChooseRule1", TextBox.Style.Tech, speaker, null, TextBox.ScreenPosition.Middle, true);
							yield return __instance.CreateRuleSequence();
							yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("CanvasChooseRule2", TextBox.Style.Tech, speaker, null, TextBox.ScreenPosition.Middle, true);
						}
						if (Singleton<TurnManager>.Instance.Opponent.NumLives == 1 && !__instance.made3rdRule)
						{
							// turnsSincePhase2 rises on every upkeep call while the boss is at one
							// life, whatever playerUpkeep is. The prompt comes on the third call
							// (values 1, 2, then 3), and made3rdRule stops it from repeating.
							__instance.turnsSincePhase2++;
							if (__instance.turnsSincePhase2 > 2)
							{
								yield return Singleton<DialogueHandler>.Instance.PlayDialogueEvent("CanvasChooseThirdRule", TextBox.Style.Tech, speaker, null, TextBox.ScreenPosition.Middle, true);
								yield return __instance.CreateRuleSequence();
								__instance.made3rdRule = true;
							}
						}
						yield break;
                    }
                    yield return enumerator;
                }


				/// <summary>
				/// Pixel-mode rule execution. Every rule whose trigger matches and whose effect can
				/// execute runs in list order, with a sound and pauses around it.
				/// </summary>
				[HarmonyPatch(typeof(CompositeRuleTriggerHandler), "ExecuteRulesWithTrigger")]
				public class nopixelcanvastopixel4
				{
					public static IEnumerator Postfix(System.Collections.IEnumerator enumerator, CompositeRuleTriggerHandler __instance, Trigger t, PlayableCard card)
					{
						if (SaveManager.saveFile.IsPart2)
						{
							// rules.Count is read on each pass, so a rule added while the loop is
							// running is also visited.
							for (int i = 0; i < __instance.rules.Count; i++)
							{
								// While triggering is disabled, rules are skipped, but the loop
								// still walks the whole list.
								if (!__instance.triggeringDisabled)
								{
									CompositeBattleRule rule = __instance.rules[i];
									if (rule.trigger == t && rule.effect.CanExecute())
									{
										__instance.triggersThisTurn++;
										// triggersThisTurn counts activations across calls. The
										// 30th activation in a turn, and any later one, runs
										// BreakInfiniteLoop instead of the effect.
										if (__instance.triggersThisTurn >= 30)
										{
											yield return __instance.BreakInfiniteLoop();
										}
										else
										{
											AudioController.Instance.PlaySound2D("oil_painting_activated", MixerGroup.TableObjectsSFX,
												1f, 0f, new AudioParams.Pitch(AudioParams.Pitch.Variation.None), null, null, null, false);
											yield return new WaitForSeconds(0.5f);
											yield return rule.effect.Execute(card);
											yield return new WaitForSeconds(0.4f);
										}
									}
								}
							}
							yield break;
						}
                        yield return enumerator;
                    }
                }
            }
        }

        /// <summary>
        /// Puts a tower on the overworld map, changes how opening hands are drawn, and runs the
        /// tower floors when the tower zone is entered.
        /// </summary>
        public class TowerEntrance
        {
            /// <summary>
            /// Runs each time the overworld player controller starts, so every overworld load
            /// rebuilds the tower and restarts the floor count at 0.
            /// </summary>
            [HarmonyPatch(typeof(OverworldPlayerController), "Start")]
            public class InstantiateTheTowerWhenThePlayerIsCreated
            {
                public static void Postfix()
                {
					completedfloors = 0;
					// The starting island's navigation zone is cloned so the tower zone has
					// working navigation. The clone is named TowerGridZone, the name the EnterZone
					// prefix checks for.
					GameObject currentGrid = GameObject.Find("Map/NavigationGrid/StartingIsland");
					GameObject TowerGrid = UnityEngine.Object.Instantiate(currentGrid);
					TowerGrid.name = "TowerGridZone";
					// Zone and sprite share layer 17 and the same x position, with the sprite
					// 0.336 units above the zone.
					TowerGrid.layer = 17;
					TowerGrid.transform.position = new Vector3(1.235f, -0.128f, 0f);
					GameObject towersprite = new GameObject();
					towersprite.name = "TowerSprite";
					towersprite.transform.position = new Vector3(1.235f, 0.208f, 0f);
					towersprite.layer = 17;
					SpriteRenderer TowerSpriteRender = towersprite.AddComponent<SpriteRenderer>();
					Texture2D TowerTexture = LoadTexture("Act2Arena");
					// The sprite uses the whole texture, a centre pivot, and 100 pixels per unit.
					TowerSpriteRender.sprite = Sprite.Create(TowerTexture, new Rect(0, 0, TowerTexture.width, TowerTexture.height), new Vector2(0.5f, 0.5f), 100);
					NavigationZone2D towerzone = TowerGrid.gameObject.GetComponent<NavigationZone2D>();
					GameObject NavigationGridGameObject = GameObject.Find("Map/NavigationGrid");
					NavigationGrid NavigationGridReal = NavigationGridGameObject.GetComponent<NavigationGrid>();
					// Placing the zone at grid cell [6, 2] makes that map square the tower
					// entrance.
					NavigationGridReal.zones[6, 2] = towerzone;
				}
            }

            /// <summary>
            /// Replaces Deck.GetFairHand in every mode. The hand has numCards cards, including one
            /// free non-Brittle card when includeTier0Card is set, plus one card playable by turn 2
            /// if the hand has none yet. Returning false skips the game's version, and __result is
            /// used instead.
            /// </summary>
            [HarmonyPatch(typeof(Deck), "GetFairHand")]
            public class FairHandFix
            {
                public static bool Prefix(ref Deck __instance, ref List<CardInfo> __result, int numCards, bool includeTier0Card = true, List<CardInfo> existingHand = null)
                {
                    List<CardInfo> hand = new List<CardInfo>();
                    // The deck's seed is replaced by the tick count, so hands differ between calls
                    // instead of following the deck's own seed.
                    __instance.randomSeed = Environment.TickCount;
                    // leftovers is the pool still available to draw from. Every card added to the
                    // hand is removed from it, so no card is drawn twice.
                    List<CardInfo> leftovers = new List<CardInfo>(__instance.cards);
                    // Cards already in hand are kept first and taken out of the draw pool.
                    if (existingHand != null)
                    {
                        leftovers.RemoveAll(x => existingHand.Contains(x));
                        hand.AddRange(existingHand);
                    }
                    if (includeTier0Card)
                    {
                        // A tier-0 card without Brittle is added if the pool has one; otherwise
                        // the hand simply has no free card.
                        List<CardInfo> freecards = leftovers.FindAll(x => x.CostTier == 0 && !x.HasAbility(Ability.Brittle));
                        if (freecards.Count > 0)
                        {
                            CardInfo freecard = freecards[SeededRandom.Range(0, freecards.Count, __instance.randomSeed++)];
                            hand.Add(freecard);
                            leftovers.Remove(freecard);
                        }
                    }
                    // Draws until the hand is one short of numCards, leaving room for the early
                    // card. The loop does not check leftovers, so the deck must hold at least
                    // numCards - 1 cards.
                    while (hand.Count < numCards - 1)
                    {
                        CardInfo drawn = leftovers[SeededRandom.Range(0, leftovers.Count, __instance.randomSeed++)];
                        hand.Add(drawn);
                        leftovers.Remove(drawn);
                    }
                    Deck deck = __instance;
                    // A card counts as early if CardCanBePlayedByTurn2WithHand accepts it for this
                    // hand, its cost tier is above 0, and it is not terrain. With numCards 4, the
                    // free card plus 2 draws makes 3. If none of them is early, an early card is
                    // added to make 4 and the last step adds nothing. If an early card was already
                    // drawn, the last step adds a random fourth card.
                    Predicate<CardInfo> playableEarly = x => deck.CardCanBePlayedByTurn2WithHand(x, hand) && x.CostTier > 0 && !x.HasTrait(Trait.Terrain);
                    if (!hand.Exists(playableEarly))
                    {
                        List<CardInfo> earlycards = leftovers.FindAll(playableEarly);
                        if (earlycards.Count > 0)
                        {
                            CardInfo earlycard = earlycards[SeededRandom.Range(0, earlycards.Count, __instance.randomSeed++)];
                            hand.Add(earlycard);
                            leftovers.Remove(earlycard);
                        }
                    }
                    // Fills the last place if it is still free, as long as cards remain in the
                    // pool.
                    if (hand.Count < numCards && leftovers.Count > 0)
                    {
                        CardInfo lastcard = leftovers[SeededRandom.Range(0, leftovers.Count, __instance.randomSeed++)];
                        hand.Add(lastcard);
                        leftovers.Remove(lastcard);
                    }
                    // Logs the tower mode chosen so far, which is null before any choice.
                    Log.LogInfo(ReplaceHowZoneEntranceWorksForTheTower.ModeChosen(null));
                    __result = hand;
                    return false;
                }
            }

            /// <summary>
            /// Intercepts entering the tower zone and runs the tower floors there; all other zones
            /// are entered normally.
            /// </summary>
            [HarmonyPatch(typeof(ZoneEntrance), "EnterZone")]
            public class ReplaceHowZoneEntranceWorksForTheTower
            {
                /// <summary>
                /// Set when a tower coroutine starts, and set back to false by each mode branch
                /// when its floor begins. While it is true, entering the zone again does not start
                /// a second coroutine.
                /// </summary>
                public static bool AlreadyStarted;
                /// <summary>
                /// The last entrance the player entered, kept so RunTowerFloor can prompt for the
                /// mode again on each floor.
                /// </summary>
                public static ZoneEntrance __instance;
                /// <summary>
                /// The mode chosen for the next floor, "Normal" or "Golly". It is null while the
                /// choice is pending.
                /// </summary>
                public static string Mode;

                public static bool Prefix(ref ZoneEntrance __instance)
                {
                    // The entrance is stored statically so that RunTowerFloor, which restarts itself
                    // after each win, can still reach the zone object.
                    ReplaceHowZoneEntranceWorksForTheTower.__instance = __instance;
                    if (__instance.gameObject.name == "TowerGridZone")
                    {
                        // Static code cannot start coroutines, so the scene's tween engine
                        // component hosts RunTowerFloor.
                        Pixelplacement.TweenSystem.TweenEngine tweenEngine = UnityEngine.Object.FindObjectOfType<Pixelplacement.TweenSystem.TweenEngine>();
                        if (!AlreadyStarted)
                        {
                            AlreadyStarted = true;
                            tweenEngine.StartCoroutine(RunTowerFloor());
                        }
                        return false;
                    }
                    else
                        return true;
                }

                /// <summary>
                /// A null argument only reads the mode, and any other value sets it. Passing null
                /// can never clear it; RunTowerFloor clears Mode directly.
                /// </summary>
                public static string ModeChosen(string whattoset = null)
                {
                    if (whattoset != null) Mode = whattoset;
                    return Mode;
                }

                /// <summary>
                /// Runs one tower floor and, after a win, starts itself again for the next one.
                /// When an entrance is set, it first asks for the mode. Golly mode fights a boss
                /// from another act, chosen by day and floor; Normal mode builds a default opponent
                /// from random pixel cards. A loss loads the overworld scene.
                /// </summary>
                public static IEnumerator RunTowerFloor()
                {
                    if (__instance != null)
                    {
                        Mode = null;
                        // A collider and a ChooseTowerMode component are added to the entrance,
                        // and its prompt is opened directly. ModeChosen is then polled until one
                        // of the buttons sets a mode.
                        __instance.gameObject.AddComponent<BoxCollider2D>();
                        ChooseTowerMode prompt = __instance.gameObject.AddComponent<ChooseTowerMode>();
                        prompt.OnPlayerCollision();
                        yield return new WaitUntil(() => ModeChosen(null) != null);
                    }

                    // Only the two known modes run a floor; any other value ends the coroutine
                    // with nothing done.
                    if (Mode == "Golly")
                    {
                        AlreadyStarted = false;
                        completedfloors++;
                        string BlueprintSubfolderName = "";
                        EncounterData encounter = new EncounterData();
                        {
                            EncounterData encounterData = new EncounterData();
                            EncounterBlueprintData blueprint = ScriptableObject.CreateInstance<EncounterBlueprintData>();
                            blueprint.turns = new List<List<EncounterBlueprintData.CardBlueprint>>();
                            // All opponent type values are boxed into a list so they can be
                            // filtered by name.
                            Array allopponents = Enum.GetValues(typeof(Opponent.Type));
                            List<object> allopponentslist = new List<object>();
                            for (int i = 0; i < allopponents.Length; i++)
                            {
                                allopponentslist.Add(allopponents.GetValue(i));
                            }
                            // Blueprints under Resources/Data whose names contain pixel or boss,
                            // in either capitalisation, are candidates. Names containing P2 are
                            // left out, so phase-two blueprints are never picked.
                            List<EncounterBlueprintData> allblueprints = Resources.LoadAll<EncounterBlueprintData>("Data").ToList().FindAll(data =>
                                (data.name.Contains("Pixel") || data.name.Contains("pixel") || data.name.Contains("boss") || data.name.Contains("Boss"))
                                && !data.name.Contains("P2"));
                            foreach (EncounterBlueprintData blueprintData in allblueprints)
                            {
                                Log.LogInfo(blueprintData.name);
                            }
                            // Boss types are the types whose names contain Boss, minus the ones
                            // excluded by name here.
                            List<object> allbosses = allopponentslist.FindAll(o =>
                            {
                                string typename = ((Opponent.Type)o).ToString();
                                return typename.Contains("Boss") && !typename.Contains("Wood") && !typename.Contains("Grimora")
                                    && !typename.Contains("Finale") && !typename.Contains("Royal") && !typename.Contains("Magnificus")
                                    && !typename.Contains("P03Boss") && !typename.Contains("LeshyBoss") && !typename.Contains("Mycologist")
                                    && !typename.Contains("Archivist");
                            });
                            // The seed is the UTC day of the month plus the floor, so the same
                            // floor on the same day gives the same boss, and each floor climbed
                            // moves the seed by one.
                            encounterData.opponentType = (Opponent.Type)allbosses[SeededRandom.Range(0, allbosses.Count, DateTime.UtcNow.Day + completedfloors)];
                            Log.LogInfo(encounterData.opponentType.ToString() + " is a boss opponent type");
                            encounterData.aiId = "";
                            encounter = encounterData;
                            // Each blueprint is scored against the boss type's lowercase name with
                            // the string comparison helper. After sorting, the last score is the
                            // highest, and Find takes the first blueprint that has that score.
                            List<int> listofsimilarity = new List<int>();
                            foreach (EncounterBlueprintData blueprintData in allblueprints)
                            {
                                int value = StringExtensions.CompareTalmerel(blueprintData.name.ToLower(), encounterData.opponentType.ToString().ToLower());
                                Log.LogInfo(blueprintData?.ToString() + "       " + value);
                                listofsimilarity.Add(value);
                            }
                            listofsimilarity.Sort();
                            blueprint = allblueprints.Find(data => StringExtensions.CompareTalmerel(data.name.ToLower(), encounterData.opponentType.ToString().ToLower()) == listofsimilarity[listofsimilarity.Count - 1]);
                            // The turn plan is built from that blueprint, with the floor number as
                            // difficulty.
                            encounterData.opponentTurnPlan = EncounterBuilder.BuildOpponentTurnPlan(blueprint, completedfloors, false);
                        }
                        // An invalid deck is filled with collection cards in collection order,
                        // then with Squirrels once the collection runs out, until the deck is
                        // valid. With a 2-card collection, collection cards 0 and 1 go in first,
                        // then Squirrels.
                        if (!GBC.SaveData.Data.deck.IsValidGBCDeck())
                        {
                            int num = 0;
                            while (!GBC.SaveData.Data.deck.IsValidGBCDeck())
                            {
                                if (GBC.SaveData.Data.collection.Cards.Count > num)
                                {
                                    GBC.SaveData.Data.deck.AddCard(GBC.SaveData.Data.collection.Cards[num]);
                                }
                                else
                                {
                                    GBC.SaveData.Data.deck.AddCard(CardLoader.GetCardByName("Squirrel"));
                                }
                                num++;
                            }
                        }
                        // A fresh encounter manager is registered as the instance and loads the
                        // battle scene. The floor then waits until the scene's TurnManager exists.
                        GameObject encmanager = new GameObject();
                        GBCEncounterManager gbcEncounterManager = encmanager.AddComponent<GBCEncounterManager>();
                        GBCEncounterManager.Instance = gbcEncounterManager;
                        GBCEncounterManager.Instance.LoadBattleScene();
                        yield return new WaitUntil(() => Singleton<TurnManager>.Instance);
                        SaveManager.SaveFile.pastRuns.Add(new RunState());
                        SaveManager.SaveFile.pastRuns.Add(new RunState());
                        // Speakers for the boss characters are added so the boss patches above can
                        // get them through GetSpeaker: Playful and Nikola for the trapper trader,
                        // Leif for the prospector, and Bailiff for the angler.
                        foreach (DialogueSpeaker.Character character in new DialogueSpeaker.Character[]
                        {
                            DialogueSpeaker.Character.Playful,
                            DialogueSpeaker.Character.Leif,
                            DialogueSpeaker.Character.Nikola,
                            DialogueSpeaker.Character.Bailiff
                        })
                        {
                            DialogueSpeaker bossspeaker = Singleton<InBattleDialogueSpeakers>.Instance.gameObject.AddComponent<DialogueSpeaker>();
                            bossspeaker.characterId = character;
                            Singleton<InBattleDialogueSpeakers>.Instance.speakers.Add(bossspeaker);
                        }
                        // If dialogue is already playing, the floor ends here and no battle is
                        // started.
                        if (Singleton<DialogueHandler>.Instance.Playing)
                        {
                            yield break;
                        }
                        Singleton<DialogueHandler>.Instance.Playing = true;
                        // A one-line dialogue event is built by hand to announce the floor number;
                        // its id is not used for any lookup here.
                        DialogueEvent speak = new DialogueEvent();
                        speak.id = "NOT NEEDED";
                        speak.speakers.Add(DialogueEvent.Speaker.Leshy);
                        speak.mainLines = new DialogueEvent.LineSet()
                        {
                            lines = new List<DialogueEvent.Line>()
                            {
                                new DialogueEvent.Line()
                                {
                                    emotion = Emotion.Anger,
                                    letterAnimation = TextDisplayer.LetterAnimation.None,
                                    text = "The current floor is: " + completedfloors
                                }
                            }
                        };
                        DialogueSpeaker floorspeaker = Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leshy);
                        if (floorspeaker != null)
                        {
                            Singleton<TextBox>.Instance.EnterSpeaker(floorspeaker);
                            floorspeaker.PlayIntroSound();
                        }
                        List<DialogueEvent.Line> lines = speak.GetLines(1);
                        for (int i = 0; i < lines.Count; i++)
                        {
                            bool firstline = i == 0;
                            float delay = firstline ? 0.25f : 0.1f;
                            yield return Singleton<TextBox>.Instance.ShowUntilInput(lines[i].text, TextBox.Style.Nature,
                                Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leshy),
                                TextBox.ScreenPosition.Middle, delay, false, firstline, null, true, lines[i].emotion);
                        }
                        Singleton<TextBox>.Instance.ExitSpeaker(Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leshy));
                        Singleton<TextBox>.Instance.Shake(1f);
                        yield return new WaitForSeconds(0.2f);
                        Singleton<TextBox>.Instance.Hide();
                        Singleton<DialogueHandler>.Instance.Playing = false;
                        // The transition seed is one higher than the boss seed, and the switch
                        // below handles results 0 to 3.
                        int transitionTyperandom = SeededRandom.Range(0, 4, DateTime.UtcNow.Day + completedfloors + 1);
                        switch (transitionTyperandom)
                        {
                            case 0:
                                yield return Singleton<GBC.CameraEffects>.Instance.QuillTransitionIn();
                                break;
                            case 1:
                                yield return Singleton<GBC.CameraEffects>.Instance.BrushTransitionIn();
                                break;
                            case 2:
                                yield return Singleton<GBC.CameraEffects>.Instance.CameraTransitionIn();
                                break;
                            case 3:
                                yield return Singleton<GBC.CameraEffects>.Instance.ScannerTransitionIn();
                                break;
                        }
                        PixelBoardSpriteSetter.BoardTheme theme = PixelBoardSpriteSetter.BoardTheme.Nature;
                        if (BlueprintSubfolderName == "Part2")
                        {
                            theme = PixelBoardSpriteSetter.BoardTheme.Undead;
                        }
                        if (BlueprintSubfolderName == "Part3")
                        {
                            theme = PixelBoardSpriteSetter.BoardTheme.Future;
                        }
                        Singleton<PixelBoardSpriteSetter>.Instance.SetSpritesForTheme(theme);
                        GameObject opponentObject = new GameObject();
                        opponentObject.name = "Opponent";
                        Opponent opponent = Opponent.SpawnOpponent(encounter);
                        TurnManager turnManager = UnityEngine.Object.FindObjectOfType<TurnManager>();
                        turnManager.opponent = opponent;
                        SaveManager.saveFile.part3Data.canvasBossEyeIndex = 1;
                        SaveManager.saveFile.part3Data.canvasBossMouthIndex = 1;
                        // The pixel skull shows the spawned opponent's lives.
                        Singleton<PixelBossSkull>.Instance.ShowLives(opponent.NumLives);
                        // The special sequencer for this boss type is installed, so the sequencer
                        // patches above (telegrapher, prospector, photographer, canvas) run during
                        // the battle.
                        turnManager.UpdateSpecialSequencer(BossBattleSequencer.GetSequencerIdForBoss(encounter.opponentType));
                        // GameSequence runs on the TurnManager; this coroutine only waits for it
                        // below.
                        turnManager.StartCoroutine(Singleton<TurnManager>.Instance.GameSequence(encounter));
                        // The floor ends when the game ends or when the TurnManager is destroyed.
                        // In the second case no result is read and nothing further starts.
                        yield return new WaitUntil(() => Singleton<TurnManager>.Instance == null || Singleton<TurnManager>.Instance.GameEnded);
                        bool playerDefeated = false;
                        // A new encounter manager replaces the one from the battle load before the
                        // scene changes.
                        encmanager = new GameObject();
                        gbcEncounterManager = encmanager.AddComponent<GBCEncounterManager>();
                        GBCEncounterManager.Instance = gbcEncounterManager;
                        if (Singleton<TurnManager>.Instance != null)
                        {
                            playerDefeated = !Singleton<TurnManager>.Instance.PlayerWon;
                            Singleton<InteractionCursor>.Instance.SetHidden(true);
                            PauseMenu.pausingDisabled = false;
                            Singleton<GBC.CameraEffects>.Instance.FadeOut();
                            yield return new WaitForSeconds(1f);
                            // A win starts the next floor at once, again on the tween engine, and
                            // completedfloors keeps counting. A loss loads the overworld scene and
                            // waits until it is active; there the player's Start postfix resets
                            // the floor count.
                            if (!playerDefeated)
                            {
                                Pixelplacement.TweenSystem.TweenEngine tweenEngine = UnityEngine.Object.FindObjectOfType<Pixelplacement.TweenSystem.TweenEngine>();
                                tweenEngine.StartCoroutine(RunTowerFloor());
                            }
                            else
                            {
                                encmanager = new GameObject();
                                gbcEncounterManager = encmanager.AddComponent<GBCEncounterManager>();
                                GBCEncounterManager.Instance = gbcEncounterManager;
                                GBCEncounterManager.Instance.LoadOverworldScene();
                                yield return new WaitUntil(() => SceneLoader.ActiveSceneName == GBC.SaveData.Data.overworldScene);
                            }
                        }
                    }

                    // Normal mode builds a random opponent from arena cards instead of a boss.
                    if (Mode == "Normal")
                    {
                        AlreadyStarted = false;
                        completedfloors++;
                        string BlueprintSubfolderName = "";
                        EncounterData encounter = new EncounterData();
                        EncounterData encounterData = new EncounterData();
                        EncounterBlueprintData blueprint = ScriptableObject.CreateInstance<EncounterBlueprintData>();
                        blueprint.turns = new List<List<EncounterBlueprintData.CardBlueprint>>();
                        // Arena cards have a pixel portrait and are GBC playable. Unless keepmoded
                        // is on, they must also be among the first 235 entries of the loaded card
                        // data.
                        Predicate<CardInfo> arenacard = info => info.pixelPortrait != null
                            && info.metaCategories.Contains(CardMetaCategory.GBCPlayable)
                            && (ScriptableObjectLoader<CardInfo>.AllData.IndexOf(info) < 235 || keepmoded.Value);
                        // The loop bound is recomputed on each pass, but with an unchanged seed it
                        // stays at one value for the whole floor.
                        for (int i = 0; i < SeededRandom.Range(4, 7, DateTime.UtcNow.Day + completedfloors + 1); i++)
                        {
                            blueprint.turns.Add(new List<EncounterBlueprintData.CardBlueprint>());
                            // The card count per turn uses the seed plus the turn index, so it can
                            // differ between turns but stays fixed within a turn.
                            for (int j = 0; j < SeededRandom.Range(1, 3, DateTime.UtcNow.Day + completedfloors + 1 + i); j++)
                            {
                                List<EncounterBlueprintData.CardBlueprint> turn = blueprint.turns[i];
                                turn.Add(new EncounterBlueprintData.CardBlueprint());
                                EncounterBlueprintData.CardBlueprint cardBlueprint = turn[j];
                                // hardness is the floor divided by 3 in integer division, never
                                // below 1: floors 1 to 5 give 1, floors 6 to 8 give 2, and floors
                                // 9 to 11 give 3.
                                int hardness = completedfloors / 3 == 0 ? 1 : completedfloors / 3;
                                // The pick is an index below the pool size divided by hardness.
                                // The pool is sorted strongest first, so higher floors limit picks
                                // to the strongest part: with 200 arena cards on floor 6, indices
                                // stay under 100, the top half. The seed uses the day, the floor
                                // and j but not the turn index, so the card in position j is the
                                // same in every turn of a floor.
                                int seed = SeededRandom.Range(0, ScriptableObjectLoader<CardInfo>.AllData.FindAll(arenacard).Count / hardness, DateTime.UtcNow.Day + completedfloors * j + 2);
                                List<CardInfo> thepool = ScriptableObjectLoader<CardInfo>.AllData.FindAll(arenacard)
                                    .OrderByDescending(info => info.Attack + info.Health + info.abilities.Count + info.specialAbilities.Count).ToList();
                                // Clamp keeps the index inside the pool.
                                cardBlueprint.card = thepool[Mathf.Clamp(seed, 0, thepool.Count - 1)];
                            }
                        }
                        // randomvalue gives the number in the board theme name checked below,
                        // using the same seed as the transition and music choices.
                        int randomvalue = SeededRandom.Range(1, 4, DateTime.UtcNow.Day + completedfloors + 1);
                        BlueprintSubfolderName = "Part" + randomvalue;
                        // The turn plan is built from the generated blueprint, with the floor
                        // number as difficulty.
                        encounterData.opponentTurnPlan = EncounterBuilder.BuildOpponentTurnPlan(blueprint, completedfloors, false);
                        encounterData.opponentType = Opponent.Type.Default;
                        encounterData.aiId = "";
                        encounter = encounterData;
                        if (!GBC.SaveData.Data.deck.IsValidGBCDeck())
                        {
                            int num = 0;
                            while (!GBC.SaveData.Data.deck.IsValidGBCDeck())
                            {
                                if (GBC.SaveData.Data.collection.Cards.Count > num)
                                {
                                    GBC.SaveData.Data.deck.AddCard(GBC.SaveData.Data.collection.Cards[num]);
                                }
                                else
                                {
                                    GBC.SaveData.Data.deck.AddCard(CardLoader.GetCardByName("Squirrel"));
                                }
                                num++;
                            }
                        }
                        GameObject encmanager = new GameObject();
                        GBCEncounterManager gbcEncounterManager = encmanager.AddComponent<GBCEncounterManager>();
                        GBCEncounterManager.Instance = gbcEncounterManager;
                        GBCEncounterManager.Instance.LoadBattleScene();
                        yield return new WaitUntil(() => Singleton<TurnManager>.Instance);
                        // As in Golly mode, if dialogue is already playing the floor ends before
                        // any battle starts.
                        if (Singleton<DialogueHandler>.Instance.Playing)
                        {
                            yield break;
                        }
                        Singleton<DialogueHandler>.Instance.Playing = true;
                        DialogueEvent speak = new DialogueEvent();
                        speak.id = "NOT NEEDED";
                        speak.speakers.Add(DialogueEvent.Speaker.Leshy);
                        speak.mainLines = new DialogueEvent.LineSet()
                        {
                            lines = new List<DialogueEvent.Line>()
                            {
                                new DialogueEvent.Line()
                                {
                                    emotion = Emotion.Anger,
                                    letterAnimation = TextDisplayer.LetterAnimation.None,
                                    text = "The current floor is: " + completedfloors
                                }
                            }
                        };
                        DialogueSpeaker floorspeaker = Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leshy);
                        if (floorspeaker != null)
                        {
                            Singleton<TextBox>.Instance.EnterSpeaker(floorspeaker);
                            floorspeaker.PlayIntroSound();
                        }
                        List<DialogueEvent.Line> lines = speak.GetLines(1);
                        for (int i = 0; i < lines.Count; i++)
                        {
                            bool firstline = i == 0;
                            float delay = firstline ? 0.25f : 0.1f;
                            yield return Singleton<TextBox>.Instance.ShowUntilInput(lines[i].text, TextBox.Style.Nature,
                                Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leshy),
                                TextBox.ScreenPosition.Middle, delay, false, firstline, null, true, lines[i].emotion);
                        }
                        Singleton<TextBox>.Instance.ExitSpeaker(Singleton<InBattleDialogueSpeakers>.Instance.GetSpeaker(DialogueSpeaker.Character.Leshy));
                        Singleton<TextBox>.Instance.Shake(1f);
                        yield return new WaitForSeconds(0.2f);
                        Singleton<TextBox>.Instance.Hide();
                        Singleton<DialogueHandler>.Instance.Playing = false;
                        int transitionTyperandom = SeededRandom.Range(0, 4, DateTime.UtcNow.Day + completedfloors + 1);
                        switch (transitionTyperandom)
                        {
                            case 0:
                                yield return Singleton<GBC.CameraEffects>.Instance.QuillTransitionIn();
                                break;
                            case 1:
                                yield return Singleton<GBC.CameraEffects>.Instance.BrushTransitionIn();
                                break;
                            case 2:
                                yield return Singleton<GBC.CameraEffects>.Instance.CameraTransitionIn();
                                break;
                            case 3:
                                yield return Singleton<GBC.CameraEffects>.Instance.ScannerTransitionIn();
                                break;
                        }
                        // A music loop is picked from the controller's loops with the floor seed,
                        // put on loop source 0, and restarted. A null entry leaves source 0's clip
                        // unchanged.
                        AudioClip loop = AudioController.Instance.Loops[SeededRandom.Range(0, AudioController.Instance.Loops.Count, DateTime.UtcNow.Day + completedfloors + 1)];
                        if (loop != null)
                        {
                            AudioController.Instance.loopSources[0].clip = loop;
                            AudioController.Instance.loopSources[0].pitch = 1f;
                            AudioController.Instance.TryRunKoreography();
                        }
                        AudioController.Instance.RestartLoop(0);
                        AudioController.Instance.loopSources[0].loop = true;
                        AudioController.Instance.loopSources[0].volume = 5f;
                        PixelBoardSpriteSetter.BoardTheme theme = PixelBoardSpriteSetter.BoardTheme.Nature;
                        if (BlueprintSubfolderName == "Part1")
                        {
                            theme = PixelBoardSpriteSetter.BoardTheme.Nature;
                        }
                        if (BlueprintSubfolderName == "Part2")
                        {
                            theme = PixelBoardSpriteSetter.BoardTheme.Undead;
                        }
                        if (BlueprintSubfolderName == "Part3")
                        {
                            theme = PixelBoardSpriteSetter.BoardTheme.Future;
                        }
                        Singleton<PixelBoardSpriteSetter>.Instance.SetSpritesForTheme(theme);
                        GameObject opponentObject = new GameObject();
                        opponentObject.name = "Opponent";
                        // A PixelOpponent is built directly instead of through
                        // Opponent.SpawnOpponent, with one life, the default type and the
                        // generated turn plan.
                        Opponent opponent = opponentObject.AddComponent<PixelOpponent>();
                        string aiName = encounter.aiId;
                        if (string.IsNullOrEmpty(aiName))
                        {
                            aiName = "AI";
                        }
                        // With no AI id set, the class DiskCardGame.AI is created by name.
                        opponent.AI = Activator.CreateInstance(CustomType.GetType("DiskCardGame", aiName)) as AI;
                        opponent.NumLives = 1;
                        opponent.OpponentType = Opponent.Type.Default;
                        // ModifyTurnPlan runs on the generated plan before the opponent uses it.
                        opponent.TurnPlan = opponent.ModifyTurnPlan(encounter.opponentTurnPlan);
                        opponent.Blueprint = encounter.Blueprint;
                        opponent.Difficulty = encounter.Difficulty;
                        opponent.ExtraTurnsToSurrender = 3;
                        TurnManager turnManager = UnityEngine.Object.FindObjectOfType<TurnManager>();
                        turnManager.opponent = opponent;
                        // No special sequencer is used in Normal mode; it is cleared before
                        // GameSequence starts and cleared again right after.
                        turnManager.SpecialSequencer = null;
                        turnManager.StartCoroutine(Singleton<TurnManager>.Instance.GameSequence(encounter));
                        Singleton<TurnManager>.Instance.SpecialSequencer = null;
                        // Wins and losses are handled the same way as in Golly mode.
                        yield return new WaitUntil(() => Singleton<TurnManager>.Instance == null || Singleton<TurnManager>.Instance.GameEnded);
                        bool playerDefeated = false;
                        encmanager = new GameObject();
                        gbcEncounterManager = encmanager.AddComponent<GBCEncounterManager>();
                        GBCEncounterManager.Instance = gbcEncounterManager;
                        if (Singleton<TurnManager>.Instance != null)
                        {
                            playerDefeated = !Singleton<TurnManager>.Instance.PlayerWon;
                            Singleton<InteractionCursor>.Instance.SetHidden(true);
                            PauseMenu.pausingDisabled = false;
                            Singleton<GBC.CameraEffects>.Instance.FadeOut();
                            yield return new WaitForSeconds(1f);
                            if (!playerDefeated)
                            {
                                Pixelplacement.TweenSystem.TweenEngine tweenEngine = UnityEngine.Object.FindObjectOfType<Pixelplacement.TweenSystem.TweenEngine>();
                                tweenEngine.StartCoroutine(RunTowerFloor());
                            }
                            else
                            {
                                encmanager = new GameObject();
                                gbcEncounterManager = encmanager.AddComponent<GBCEncounterManager>();
                                GBCEncounterManager.Instance = gbcEncounterManager;
                                GBCEncounterManager.Instance.LoadOverworldScene();
                                yield return new WaitUntil(() => SceneLoader.ActiveSceneName == GBC.SaveData.Data.overworldScene);
                            }
                        }
                    }
                }

                /// <summary>
                /// Mode prompt placed on the tower entrance. Its two buttons set Mode through
                /// ModeChosen, which RunTowerFloor is waiting on.
                /// </summary>
                public class ChooseTowerMode : DisplayTextVolume
                {
                    /// <summary>
                    /// Button 0 is Normal and button 1 is Golly, matching the Prompt's button order
                    /// below; any other index changes nothing.
                    /// </summary>
                    public void OnTextBoxButtonPressed(int buttonIndex)
                    {
                        if (buttonIndex == 0)
                        {
                            ModeChosen("Normal");
                        }
                        if (buttonIndex == 1)
                        {
                            ModeChosen("Golly");
                        }
                    }

                    /// <summary>
                    /// RunTowerFloor calls this directly rather than through a collision. It sets
                    /// the text style and opens the prompt.
                    /// </summary>
                    public override void OnPlayerCollision()
                    {
                        style = TextBox.Style.Nature;
                        StartCoroutine(ShowSingleTextLine("Which mode of tower you should play?", false));
                    }

                    /// <summary>
                    /// lastLine is not used. The prompt always shows the two mode buttons and has
                    /// no speaker.
                    /// </summary>
                    public override IEnumerator ShowSingleTextLine(string message, bool lastLine)
                    {
                        yield return Singleton<TextBox>.Instance.ShowUntilInput(message, style, null, screenPosition, 0f, true, false,
                            new TextBox.Prompt("Normal Mode.", "Golly Mode.", OnTextBoxButtonPressed), true, Emotion.Neutral);
                    }
                }
            }
        }




/// <summary>
/// Button that answers the alternate select input and, optionally, a bound button or key. It can
/// swap sprites, show a hover border and shift its contents while held. It exposes OnButtonDown and
/// OnButtonUp; the photographer drone patch adds it to the camera button so the alternate press
/// restores a snapshot.
/// </summary>
public class AlternateUIButton : AlternateInputInteractable
{
		/// <summary>
		/// Inspector-set fields. ShowIf only controls which fields the Odin inspector displays.
		/// </summary>
		[Header("Visual")]
		[SerializeField]
		private CursorType cursorType;

		[SerializeField]
		private bool changeSprite;

		[ShowIf("changeSprite", true)]
		public Sprite defaultSprite;

		[ShowIf("changeSprite", true)]
		public Sprite hoveringSprite;

		[ShowIf("changeSprite", true)]
		public Sprite downSprite;

		[ShowIf("changeSprite", true)]
		public Sprite disabledSprite;

		[SerializeField]
		private GameObject pixelBorder;

		[ShowIf("pixelBorder", true)]
		[SerializeField]
		private bool disableBorderWhenInputDown;

		[SerializeField]
		private Transform buttonContentsParent;

		[ShowIf("@buttonContentsParent != null", true)]
		[SerializeField]
		private float contentsShiftAmount = 0.01f;

		[Header("Input")]
		[SerializeField]
		private Button inputButton;

		[SerializeField]
		private KeyCode inputKey;

		[SerializeField]
		private bool inputWhilePaused;

		[Header("Gamepad")]
		[SerializeField]
		private bool hiddenInGamepadMode;

		/// <summary>
		/// Called with this button on press and on release. ClearDelegates sets both to null.
		/// </summary>
		public System.Action<AlternateUIButton> OnButtonDown;

		public System.Action<AlternateUIButton> OnButtonUp;

		/// <summary>
		/// Whether the button is currently held; CursorExit reads it to release a held button.
		/// </summary>
		private bool down;
		/// <summary>
		/// Always AlternateUse, whatever cursorType holds.
		/// </summary>
		public override CursorType CursorType
		{
			get
			{
				return CursorType.AlternateUse;
			}
		}

		/// <summary>
		/// inputWhilePaused decides whether ManagedUpdate runs while the game is paused, so the
		/// bound button and key can work then too.
		/// </summary>
		public override bool UpdateWhenPaused
		{
			get
			{
				return this.inputWhilePaused;
			}
		}

		public override bool CollisionIs2D
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Polls the bound input button and key each frame when they are set, and hides the sprite
		/// in gamepad mode if hiddenInGamepadMode is set.
		/// </summary>
		public override void ManagedUpdate()
		{
			if (this.inputButton != Button.None)
			{
				this.UpdateInputButton();
			}
			if (this.inputKey != KeyCode.None)
			{
				this.UpdateInputKey();
			}
			SpriteRenderer component = base.GetComponent<SpriteRenderer>();
			if (component != null)
			{
				component.enabled = (!this.hiddenInGamepadMode || !Singleton<GamepadInputHandler>.Instance.GamepadMode);
			}
		}
		public void ResetSprite()
		{
			base.GetComponent<SpriteRenderer>().sprite = this.defaultSprite;
		}
		/// <summary>
		/// Alternate select start and end map to press and release.
		/// </summary>
		public override void OnAlternateSelectStarted()
		{
			this.Press(true);
		}
		public override void OnAlternateSelectEnded()
		{
			this.Press(false);
		}
		public override void CursorEnter()
		{
			this.SetPixelBorderShown(true);
			this.TrySetHoveringSprite();
		}
		/// <summary>
		/// Leaving the button while it is held releases it, so OnButtonUp fires and the button does
		/// not stay down.
		/// </summary>
		public override void CursorExit()
		{
			if (this.down)
			{
				this.Press(false);
			}
			this.SetPixelBorderShown(false);
			if (this.changeSprite && this.hoveringSprite != null)
			{
				base.GetComponent<SpriteRenderer>().sprite = this.defaultSprite;
			}
		}
		/// <summary>
		/// The sprite is reset only if a disabled sprite exists, since only then did disabling swap
		/// it.
		/// </summary>
		public override void OnInteractionEnabled()
		{
			if (this.disabledSprite != null)
			{
				this.ResetSprite();
			}
		}
		public override void OnInteractionDisabled()
		{
			this.SetPixelBorderShown(false);
			if (this.disabledSprite != null)
			{
				base.GetComponent<SpriteRenderer>().sprite = this.disabledSprite;
			}
		}
		/// <summary>
		/// Also drops both button callbacks.
		/// </summary>
		public override void ClearDelegates()
		{
			base.ClearDelegates();
			this.OnButtonDown = null;
			this.OnButtonUp = null;
		}
		private void UpdateInputButton()
		{
			if (InputButtons.GetButtonDown(this.inputButton))
			{
				this.Press(true);
			}
			if (InputButtons.GetButtonUp(this.inputButton))
			{
				this.Press(false);
			}
		}
		private void UpdateInputKey()
		{
			if (Input.GetKeyDown(this.inputKey))
			{
				this.Press(true);
			}
			if (Input.GetKeyUp(this.inputKey))
			{
				this.Press(false);
			}
		}
		private void TrySetHoveringSprite()
		{
			if (this.changeSprite && this.hoveringSprite != null)
			{
				base.GetComponent<SpriteRenderer>().sprite = this.hoveringSprite;
			}
		}

		/// <summary>
		/// Central press handler: updates the held flag, the sprite, the content offset and the
		/// border, then raises OnButtonDown or OnButtonUp. Every input path in this class goes
		/// through here.
		/// </summary>
		private void Press(bool down)
		{
			this.down = down;
			if (this.changeSprite)
			{
				// On release, the hover sprite comes back if the cursor is still over the button.
				base.GetComponent<SpriteRenderer>().sprite = (down ? this.downSprite : this.defaultSprite);
				if (!down && Singleton<InteractionCursor>.Instance.CurrentInteractable == this)
				{
					this.TrySetHoveringSprite();
				}
			}
			if (this.buttonContentsParent != null)
			{
				// Contents move down by contentsShiftAmount while held, 0.01 units by default, and
				// return to 0 on release.
				this.buttonContentsParent.transform.localPosition = new Vector2(0f, down ? (-this.contentsShiftAmount) : 0f);
			}
			// The border hides while the button is held and shows again on release, but only while
			// the cursor is on this button.
			if (this.disableBorderWhenInputDown && Singleton<InteractionCursor>.Instance.CurrentInteractable == this)
			{
				this.SetPixelBorderShown(!down);
			}
			if (down)
			{
				this.OnButtonDown?.Invoke(this);
			}
			else
			{
				this.OnButtonUp?.Invoke(this);
			}
		}
		private void SetPixelBorderShown(bool shown)
		{
			if (this.pixelBorder != null)
			{
				this.pixelBorder.SetActive(shown);
			}
		}
	}
}
}
