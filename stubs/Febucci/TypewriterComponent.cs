// Stand-in for Febucci Text Animator 3's typewriter (Febucci.TextAnimatorForUnity.TypewriterComponent) and
// TextAnimator_TMP: ShowText puts the text into the TMP_Text on the same object and types it out, a character
// every 0.03 s on the player loop's clock; SkipTypewriter shows it all at once; StartDisappearingText removes
// the characters one by one from the end. The characters shown so far are the TMP_Text's text.
using TMPro;
using UnityEngine;

namespace Febucci.TextAnimatorForUnity.TextMeshPro
{
    public class TextAnimator_TMP : MonoBehaviour
    {
    }
}

namespace Febucci.TextAnimatorForUnity
{
    public class TypewriterComponent : MonoBehaviour
    {
        const float SecondsPerCharacter = 0.03f;

        string fullText = "";
        float shown;          // characters shown, fractional while typing
        bool showing, disappearing;

        TMP_Text Label { get { return GetComponent<TMP_Text>(); } }

        public void ShowText(string text)
        {
            fullText = text ?? "";
            disappearing = false;
            shown = 0;
            showing = true;
            Refresh();
        }

        public void StartShowingText(bool restart = false)
        {
            if (restart) shown = 0;
            disappearing = false;
            showing = true;
            Refresh();
        }

        public void SkipTypewriter()
        {
            showing = false;
            disappearing = false;
            shown = fullText.Length;
            Refresh();
        }

        public void StartDisappearingText()
        {
            showing = false;
            disappearing = true;
        }

        public void StopDisappearingText()
        {
            disappearing = false;
        }

        void Update()
        {
            if (!showing && !disappearing) return;
            float step = Time.deltaTime / SecondsPerCharacter;
            if (showing)
            {
                shown = Mathf.Min(fullText.Length, shown + step);
                if (shown >= fullText.Length) showing = false;
            }
            else
            {
                shown = Mathf.Max(0f, shown - step);
                if (shown <= 0f) disappearing = false;
            }
            Refresh();
        }

        void Refresh()
        {
            TMP_Text label = Label;
            // The text itself is cut, so a Text Animator tag such as <wave> is typed out as it
            // stands; Text Animator strips its tags and hides characters instead.
            if (label != null) label.text = fullText.Substring(0, (int)shown);
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class TagInfoAttribute : System.Attribute
    {
        readonly string tagID;
        public TagInfoAttribute(string tagID) { this.tagID = tagID; }
    }
}

namespace Febucci.TextAnimatorForUnity.Actions.Core
{
    using Febucci.TextAnimatorCore.Typing;

    // An action asset: the tag it answers to in the text and the running action it makes.
    public abstract class ActionScriptableBase : ScriptableObject
    {
        public abstract string TagID { get; set; }
        public abstract IActionState CreateActionFrom(ActionMarker marker, object typewriter);
    }
}

namespace Febucci.TextAnimatorCore.Typing
{
    public enum ActionStatus
    {
        Running,
        Completed,
        Skipped,
    }

    // Where an action tag stands in the text.
    public sealed class ActionMarker
    {
    }

    // The typewriter's progress, handed to a running action.
    public struct TypingInfo
    {
    }

    public interface IActionState
    {
        ActionStatus Progress(float deltaTime, ref TypingInfo typingInfo);
        void Cancel();
    }
}

// Text Animator 2's namespace: the game names it in a `using` and takes nothing from it.
namespace Febucci.UI
{
    internal static class NamespaceMarker
    {
    }
}
