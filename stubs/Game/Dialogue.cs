// Stand-in for the card game's dialogue (DiskCardGame, GBC): dialogue events, speakers, the text box and
// its prompts. Lines are logged; a prompt reads the chosen button index from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using DiskCardGame;
using UnityEngine;

namespace DiskCardGame
{
    public enum Emotion { Neutral, Anger }

    public class TextDisplayer
    {
        public enum LetterAnimation { None }
    }

    public class DialogueEvent
    {
        public enum Speaker { Leshy }

        public class LineSet
        {
            public List<Line> lines = new List<Line>();
        }

        public class Line
        {
            public Emotion emotion;
            public TextDisplayer.LetterAnimation letterAnimation;
            public string text;
        }

        public string id;
        public List<Speaker> speakers = new List<Speaker>();
        public LineSet mainLines = new LineSet();

        public List<Line> GetLines(int repeatIndex) => mainLines.lines;
    }
}

namespace GBC
{
    public class DialogueSpeaker : ManagedBehaviour
    {
        public enum Character { Leshy, Fingers, Playful, Nikola, Leif, Bailiff }

        public Character characterId;

        public void PlayIntroSound() => Console.WriteLine("[sound] " + characterId + " enters");
    }

    public class InBattleDialogueSpeakers : ManagedBehaviour
    {
        public List<DialogueSpeaker> speakers = new List<DialogueSpeaker>();

        public DialogueSpeaker GetSpeaker(DialogueSpeaker.Character character) => speakers.Find(s => s.characterId == character);
    }

    public class PixelText : ManagedBehaviour
    {
        public string text;

        public void SetText(string text, bool immediate) => this.text = text;
    }

    public class TextBox : ManagedBehaviour
    {
        public enum Style { Nature, Tech }

        public enum ScreenPosition { Middle }

        public class Prompt
        {
            public string option0;
            public string option1;
            public Action<int> callback;

            public Prompt(string option0, string option1, Action<int> callback)
            {
                this.option0 = option0;
                this.option1 = option1;
                this.callback = callback;
            }
        }

        public PixelText text;
        public DialogueSpeaker speaker;
        public bool hidden = true;

        void Awake() => text = gameObject.AddComponent<PixelText>();

        /// <summary>Shows the message; with a prompt, the player's line gives the button index (0 when it is not a number).</summary>
        public IEnumerator ShowUntilInput(string message, Style style, DialogueSpeaker speaker, ScreenPosition screenPosition, float delay, bool x = true, bool y = false, Prompt prompt = null, bool z = true, Emotion emotion = Emotion.Neutral)
        {
            hidden = false;
            text.SetText(message, true);
            Console.WriteLine("[textbox] " + (speaker != null ? speaker.characterId + ": " : "") + message);
            if (prompt != null)
            {
                Console.WriteLine("[prompt] 0: " + prompt.option0 + "  1: " + prompt.option1);
                int.TryParse(Console.In.ReadLine(), out int index);
                prompt.callback(index);
            }
            yield return new WaitForSeconds(delay);
        }

        public void EnterSpeaker(DialogueSpeaker speaker) => this.speaker = speaker;

        public void ExitSpeaker(DialogueSpeaker speaker) => this.speaker = null;

        public void Shake(float intensity) => Console.WriteLine("[textbox] shake");

        public void Hide() => hidden = true;
    }

    public class DialogueHandler : ManagedBehaviour
    {
        public bool Playing { get; set; }

        public IEnumerator PlayDialogueEvent(string eventId, TextBox.Style style, DialogueSpeaker speaker, string[] variableStrings, TextBox.ScreenPosition screenPosition, bool advanceOnInput)
        {
            // This stub only logs the event id and shows none of the event's lines, unlike the
            // game's handler, which plays the dialogue.
            Console.WriteLine("[dialogue] " + eventId);
            yield return null;
        }
    }

    /// <summary>A volume that shows its text when the player walks into it.</summary>
    public class DisplayTextVolume : ManagedBehaviour
    {
        public TextBox.Style style;
        public TextBox.ScreenPosition screenPosition;

        public virtual void OnPlayerCollision() => StartCoroutine(ShowSingleTextLine(name, true));

        public virtual IEnumerator ShowSingleTextLine(string message, bool lastLine)
        {
            yield return Singleton<TextBox>.Instance.ShowUntilInput(message, style, null, screenPosition, 0f);
        }
    }
}
