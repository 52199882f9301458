namespace Meldaren.UI
{
    // The tabs of the home screens' tab menu (UITabMenu, UITabMenuButton); a tapped tab reaches
    // HomeBaseView.ButtonTapMenuTapped, which performs the segue of that tab.
    public static class TabMenu
    {
        public enum Tab
        {
            Play,
            ShopTapped,
            GeniusesTapped,
            PlayersTapped,
            HomeTapped,
            WaysToPlayTapped
        }
    }
}
