// Stand-in for the card game's data assets (DiskCardGame): a small table of cards, abilities, stat icons
// and encounter blueprints, loaded into ScriptableObjectLoader<CardInfo>.AllData and Resources "Data".
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DiskCardGame
{
    public static class GameData
    {
        // name, attack/health, blood, bones, energy, abilities, traits, pixel portrait, pixel-playable
        static readonly string[] CardTable =
        {
            "Squirrel      0/1 0 0 0 -              -       pixel -",
            "PeltWolf      0/2 0 0 0 -              Pelt    pixel -",
            "GoldNugget    0/2 0 0 0 -              Terrain pixel -",
            "Tree_Hologram 0/3 0 0 0 -              Terrain -     -",
            "BrokenBot     0/1 0 0 0 -              Terrain -     -",
            "Mummy_Telegrapher 3/3 0 0 3 -          -       -     -",
            "!BUILDACARD_BASE  0/0 0 0 0 -          -       -     -",
            "Rabbit        0/1 0 0 0 -              -       pixel playable",
            "Skeleton      1/1 0 0 0 Brittle        -       pixel playable",
            "Stoat         1/2 1 0 0 -              -       pixel playable",
            "Porcupine     1/2 1 0 0 Sharp          -       pixel playable",
            "Ant           0/2 1 0 0 -              -       pixel playable",
            "Automaton     1/2 0 0 2 -              -       pixel playable",
            "Sentry        1/3 0 0 2 Sharp          -       pixel playable",
            "Bat           2/1 0 4 0 Flying         -       pixel playable",
            "Wolf          3/2 2 0 0 -              -       pixel playable",
            "Raven         2/3 2 0 0 Flying         -       pixel playable",
            "Mantis        2/2 2 0 0 Sharp,Flying   -       pixel playable",
            "Grizzly       4/6 3 0 0 -              -       pixel playable",
            "Moose         3/7 3 0 0 Sharp          -       pixel playable",
            "Boulder       0/5 0 0 0 -              Terrain pixel playable",
        };

        static readonly string[] BlueprintTable =
        {
            "ProspectorBoss     Stoat;Wolf;Grizzly",
            "ProspectorBossP2   Wolf,Wolf;Grizzly",
            "AnglerBoss         Porcupine;Raven;Moose",
            "TrapperTraderBoss  Stoat;Bat;Wolf",
            "TelegrapherBoss    Automaton;Sentry;Sentry",
            "PhotographerBoss   Raven;Mantis;Grizzly",
            "PhotographerBossP2 Mantis,Raven;Moose",
            "CanvasBoss         Automaton;Mantis;Moose",
            "CanvasBossPX       Sentry,Sentry;Grizzly",
        };

        public static readonly Dictionary<Ability, AbilityInfo> Abilities = new Dictionary<Ability, AbilityInfo>
        {
            [Ability.Brittle] = new AbilityInfo { rulebookName = "Brittle", rulebookDescription = "After attacking, [creature] perishes." },
            [Ability.Sharp] = new AbilityInfo { rulebookName = "Sharp Quills", rulebookDescription = "Once [creature] is struck, the striker takes 1 damage." },
            [Ability.Flying] = new AbilityInfo { keywordAbility = true, rulebookName = "Airborne", rulebookDescription = "[creature] attacks the opponent directly, over the cards in its way." },
        };

        public static readonly Dictionary<SpecialStatIcon, StatIconInfo> StatIcons = new Dictionary<SpecialStatIcon, StatIconInfo>
        {
            [SpecialStatIcon.Ants] = new StatIconInfo { gbcDescription = "The power of [creature] is the number of Ants on your side." },
        };

        static List<UnityEngine.Object> cards;
        static List<UnityEngine.Object> blueprints;

        public static List<UnityEngine.Object> Assets(string folder)
        {
            if (cards == null)
            {
                cards = CardTable.Select(ParseCard).ToList<UnityEngine.Object>();
                blueprints = BlueprintTable.Select(ParseBlueprint).ToList<UnityEngine.Object>();
            }
            return folder == "Cards" ? cards : folder == "Data" ? blueprints : new List<UnityEngine.Object>();
        }

        static CardInfo ParseCard(string row)
        {
            string[] f = row.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] stats = f[1].Split('/');
            CardInfo card = new CardInfo
            {
                name = f[0],
                displayedName = f[0],
                baseAttack = int.Parse(stats[0]),
                baseHealth = int.Parse(stats[1]),
                cost = int.Parse(f[2]),
                bonesCost = int.Parse(f[3]),
                energyCost = int.Parse(f[4]),
                specialStatIcon = f[0] == "Ant" ? SpecialStatIcon.Ants : SpecialStatIcon.None,
                pixelPortrait = f[7] == "pixel" ? new Sprite() : null,
            };
            card.abilities.AddRange(Words(f[5]).Select(a => (Ability)Enum.Parse(typeof(Ability), a)));
            card.traits.AddRange(Words(f[6]).Select(t => (Trait)Enum.Parse(typeof(Trait), t)));
            if (f[8] == "playable")
            {
                card.metaCategories.Add(CardMetaCategory.GBCPlayable);
            }
            return card;
        }

        static EncounterBlueprintData ParseBlueprint(string row)
        {
            string[] f = row.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            EncounterBlueprintData blueprint = ScriptableObject.CreateInstance<EncounterBlueprintData>();
            blueprint.name = f[0];
            blueprint.turns = f[1].Split(';').Select(turn => turn.Split(',').Select(card => new EncounterBlueprintData.CardBlueprint
            {
                card = (CardInfo)cards.Find(c => c.name == card),
            }).ToList()).ToList();
            return blueprint;
        }

        static IEnumerable<string> Words(string field) => field == "-" ? new string[0] : field.Split(',');
    }
}
