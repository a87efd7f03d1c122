// Stand-in for the card game's framework (DiskCardGame): managed behaviours, singletons, resource and
// type look-ups, seeded randomness, loaded data, and the cursor's interactables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DiskCardGame
{
    public class ManagedBehaviour : MonoBehaviour
    {
        public virtual void ManagedUpdate()
        {
        }

        public virtual bool UpdateWhenPaused => false;

        /// <summary>The game's own sequence of a patched method: it logs that it ran.</summary>
        public static IEnumerator OriginalSequence(string method)
        {
            Console.WriteLine("[original] " + method);
            yield break;
        }
    }

    public class Singleton<T> : ManagedBehaviour where T : UnityEngine.Object
    {
        public static T Instance => FindObjectOfType<T>();
    }

    /// <summary>Prefabs the plug-in loads by path; each is built once and kept out of every scene.</summary>
    public static class ResourceBank
    {
        static readonly Dictionary<string, UnityEngine.Object> prefabs = new Dictionary<string, UnityEngine.Object>();

        public static T Get<T>(string path) where T : UnityEngine.Object
        {
            if (!prefabs.ContainsKey(path) && path == "Prefabs/gbcui/WideTextButton")
            {
                GameObject button = new GameObject("WideTextButton");
                button.AddComponent<GBC.GenericUIButton>();
                button.AddComponent<SpriteRenderer>();
                GameObject text = new GameObject("Text");
                text.AddComponent<GBC.PixelText>();
                text.transform.SetParent(button.transform);
                GameObject.all.Remove(button);
                GameObject.all.Remove(text);
                prefabs[path] = button;
            }
            // Only the wide text button path is built here, so any other path gives null; the
            // game's bank loads other prefabs from Resources.
            return prefabs.TryGetValue(path, out UnityEngine.Object prefab) ? (T)prefab : null;
        }
    }

    public static class CustomType
    {
        public static Type GetType(string nameSpace, string typeName) => Type.GetType(nameSpace + "." + typeName);
    }

    public static class Localization
    {
        /// <summary>
        /// This stub returns the English text as given, whatever the language; the game's
        /// localization looks up the translation for the chosen language.
        /// </summary>
        public static string Translate(string english) => english;
    }

    public static class SeededRandom
    {
        /// <summary>The same seed always gives the same value; max is exclusive.</summary>
        public static int Range(int min, int max, int seed) => max <= min ? min : new System.Random(seed).Next(min, max);
    }

    public static class ScriptableObjectLoader<T> where T : UnityEngine.Object
    {
        public static List<T> AllData { get; } = GameData.Assets("Cards").OfType<T>().ToList();
    }

    public enum CursorType { Default, Use, AlternateUse }

    public enum Button { None }

    /// <summary>No gamepad is attached: no button goes down or up.</summary>
    public static class InputButtons
    {
        public static bool GetButtonDown(Button button) => false;

        public static bool GetButtonUp(Button button) => false;
    }

    public class InteractableBase : ManagedBehaviour
    {
        public virtual CursorType CursorType => CursorType.Default;

        public virtual bool CollisionIs2D => false;

        public virtual void CursorEnter()
        {
        }

        public virtual void CursorExit()
        {
        }

        public virtual void OnInteractionEnabled()
        {
        }

        public virtual void OnInteractionDisabled()
        {
        }

        public virtual void ClearDelegates()
        {
        }
    }

    /// <summary>The cursor's click on this object invokes CursorSelectStarted.</summary>
    public class MainInputInteractable : InteractableBase
    {
        public Action<MainInputInteractable> CursorSelectStarted;

        public override void ClearDelegates() => CursorSelectStarted = null;
    }

    public class AlternateInputInteractable : MainInputInteractable
    {
        public virtual void OnAlternateSelectStarted()
        {
        }

        public virtual void OnAlternateSelectEnded()
        {
        }
    }

    public class HighlightedInteractable : MainInputInteractable
    {
        public CursorType HighlightCursorType { get; set; }
    }

    public class InteractionCursor : ManagedBehaviour
    {
        public bool hidden;

        public InteractableBase CurrentInteractable { get; set; }

        public void SetHidden(bool hidden) => this.hidden = hidden;
    }

    public class GamepadInputHandler : ManagedBehaviour
    {
        public bool GamepadMode { get; set; }
    }

    public class PauseMenu
    {
        public static bool pausingDisabled;
    }
}
