/*
 * Lists region codes as an enum. ASIA is 0 and each following code is one higher, so reordering
 * the entries changes their numeric values.
 */
namespace Meldaren.Data
{
    public class PhotonRegion
    {
        public enum RegionCode
        {
            ASIA=0,
            AU,
            CAE,
            CN,
            EU,
            IN,
            JP,
            RU,
            RUE,
            ZA,
            SA,
            KR,
            TR,
            US,
            USW
        };
        
    }
}
