using System.Globalization;
using TMPro;
using Utilities;

// The text rules as extension methods on string and char (the registration, profile, team and support forms,
// the modal's buttons and the answer labels call them this way).
public static class TextExtensions
{
    public static bool IsValidEmail(this string email)
    {
        return Meldaren.Utilities.Utilities.IsValidEmail(email);
    }

    public static string PreventOrphans(this string text, TMP_Text label)
    {
        return TextUtils.PreventOrphans(text, label);
    }

    public static bool IsEmoji(this char c)
    {
        return TextUtils.IsEmoji(c);
    }

    public static string RemoveEmojis(this string text)
    {
        return TextUtils.RemoveEmojis(text);
    }

    // How many characters a name shows, white space left out (an accented letter or an emoji counts once).
    // The forms ask for 2 in a first name and 3 in a team name.
    public static int NameCharacterCount(this string name)
    {
        if (string.IsNullOrEmpty(name))
            return 0;

        int count = 0;
        TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(name);
        while (elements.MoveNext())
        {
            if (!string.IsNullOrWhiteSpace(elements.GetTextElement()))
                count++;
        }
        return count;
    }

    // The text on two lines, broken at the space nearest its middle (a long button label); unchanged without a space.
    public static string InsertLineBreak(this string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        int middle = text.Length / 2;
        int best = -1;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == ' ' && (best < 0 || System.Math.Abs(i - middle) < System.Math.Abs(best - middle)))
                best = i;
        }
        if (best < 0)
            return text;

        return text.Substring(0, best) + "\n" + text.Substring(best + 1);
    }
}
