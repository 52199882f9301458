/*
 * Pairs a term key with display text for a button.
 */
namespace Meldaren.Data
{
    public class ButtonData
    {
        public string TermKey;
        public string Text;
    }
}
