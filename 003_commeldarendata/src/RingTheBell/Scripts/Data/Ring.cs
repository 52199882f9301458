/*
 * A ring is identified here only by its colour string.
 */
namespace Meldaren.Data
{
    public class Ring
    {
        public string Color;
    }
}
