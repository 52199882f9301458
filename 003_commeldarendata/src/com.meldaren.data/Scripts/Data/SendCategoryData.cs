namespace Meldaren.Data
{
    // Photon payload (JSON) of a chosen category: the category, its colour (JsonUtility JSON of a Color32),
    // the ring colour when it was picked for a ring, and whether it was a random pick.
    public class SendCategoryData
    {
        public CategoryData Category;
        public string CategoryColor;
        public string RingColor;
        public bool IsRandom;

        public SendCategoryData(CategoryData category, string categoryColor, string ringColor, bool isRandom = false)
        {
            Category = category;
            CategoryColor = categoryColor;
            RingColor = ringColor;
            IsRandom = isRandom;
        }
    }
}
