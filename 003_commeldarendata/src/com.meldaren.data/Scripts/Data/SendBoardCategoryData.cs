namespace Meldaren.Data
{
    // Photon payload (JSON) of a virtual-board space choice: the space index, its category,
    // its VirtualBoardData.BoardType name and its ring colour.
    public class SendBoardCategoryData
    {
        public int BoardIndex;
        public int CategoryId;
        public string BoardType;
        public string RingColor;

        public SendBoardCategoryData(int boardIndex, int categoryId, string boardType, string ringColor)
        {
            BoardIndex = boardIndex;
            CategoryId = categoryId;
            BoardType = boardType;
            RingColor = ringColor;
        }
    }
}
