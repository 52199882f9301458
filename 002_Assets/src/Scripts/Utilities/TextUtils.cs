using System.Text;
using TMPro;

namespace Utilities
{
    public static class TextUtils
    {
        private const char NoBreakSpace = '\u00A0';

        // A storage-host path made fit for a URL: each segment percent-encoded (spaces and the like), the slashes
        // between segments kept, backslashes made slashes. A path that is already encoded stays as it is.
        public static string WebFriendly(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            string[] segments = path.Trim().Replace('\\', '/').Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = System.Uri.EscapeDataString(System.Uri.UnescapeDataString(segments[i]));
            }
            return string.Join("/", segments);
        }

        // The text for a label, with its last two words joined by a no-break space, so that wrapping in the label
        // never leaves the last word alone on the last line. Only for three words or more (two joined words may
        // need to wrap), and never inside a rich-text tag. The label is the one the text goes into.
        public static string PreventOrphans(string text, TMP_Text label)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            int end = text.Length - 1;
            while (end >= 0 && char.IsWhiteSpace(text[end]))
                end--;

            int lastSpace = -1;
            int spacesInLastLine = 0;
            bool inTag = false;
            for (int i = end; i >= 0; i--)
            {
                char c = text[i];
                if (c == '\n')
                    break;
                if (c == '>')
                    inTag = true;
                else if (c == '<')
                    inTag = false;
                else if (c == ' ' && !inTag && i > 0 && text[i - 1] != ' ')
                {
                    if (lastSpace < 0)
                        lastSpace = i;
                    spacesInLastLine++;
                }
            }

            if (lastSpace < 0 || spacesInLastLine < 2)
                return text;

            return text.Substring(0, lastSpace) + NoBreakSpace + text.Substring(lastSpace + 1);
        }

        // The letters of the text and its spaces (any white space becomes a space); everything else dropped.
        public static string AlphaOnly(string s)
        {
            return Keep(s, false);
        }

        // The letters and digits of the text and its spaces (any white space becomes a space); everything else dropped.
        public static string AlphaNumericOnly(string s)
        {
            return Keep(s, true);
        }

        private static string Keep(string s, bool digits)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            var result = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (char.IsLetter(c) || (digits && char.IsDigit(c)))
                    result.Append(c);
                else if (char.IsWhiteSpace(c))
                    result.Append(' ');
            }
            return result.ToString();
        }

        // Whether a typed character belongs to an emoji. An input field hands over one UTF-16 unit at a time, so
        // both halves of a surrogate pair count (outside the basic plane, names hold next to nothing else), as do
        // the emoji of the basic plane and the joiners, selectors and keycaps that build emoji sequences.
        public static bool IsEmoji(char c)
        {
            return char.IsSurrogate(c) || IsEmojiCodePoint(c);
        }

        // The text without its emoji (whole sequences: pictographs, skin tones, joiners, selectors, flags, tags).
        public static string RemoveEmojis(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            var result = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (char.IsHighSurrogate(c) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                {
                    int codePoint = char.ConvertToUtf32(c, s[i + 1]);
                    if (!IsEmojiCodePoint(codePoint))
                    {
                        result.Append(c).Append(s[i + 1]);
                    }
                    i++;
                }
                else if (!char.IsSurrogate(c) && !IsEmojiCodePoint(c))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private static bool IsEmojiCodePoint(int cp)
        {
            return cp == 0x200D                        // zero-width joiner
                || cp == 0x20E3                        // combining keycap
                || (cp >= 0xFE00 && cp <= 0xFE0F)      // variation selectors
                || cp == 0x203C || cp == 0x2049        // double exclamation, exclamation question mark
                || cp == 0x2122 || cp == 0x2139        // trade mark, information
                || (cp >= 0x2194 && cp <= 0x21AA)      // arrows
                || (cp >= 0x231A && cp <= 0x23FF)      // watch, hourglass, media keys
                || cp == 0x24C2
                || (cp >= 0x25AA && cp <= 0x25FE)      // geometric shapes used as emoji
                || (cp >= 0x2600 && cp <= 0x27BF)      // miscellaneous symbols, dingbats
                || (cp >= 0x2934 && cp <= 0x2935)
                || (cp >= 0x2B05 && cp <= 0x2B55)      // arrows, star, circle
                || cp == 0x3030 || cp == 0x303D || cp == 0x3297 || cp == 0x3299
                || (cp >= 0x1F000 && cp <= 0x1FAFF)    // mahjong ... symbols and pictographs extended-A
                || (cp >= 0xE0020 && cp <= 0xE007F);   // tag characters (subdivision flags)
        }
    }
}
