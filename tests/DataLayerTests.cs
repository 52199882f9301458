using Meldaren.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Meldaren.Tests
{
    // Backend replies, shaped as the backend sends them, read into the game's own data classes.
    public class DataLayerTests
    {
        [Fact]
        public void CatalogReplyBecomesCategoriesWithTheFieldsTheShopReads()
        {
            var reply = JObject.Parse(@"{""data"":{""status"":""success"",""data"":{
                ""Currencies"":[],
                ""Items"":[{""Id"":""7"",""ItemType"":""category"",""Prices"":[{""IAP"":""cat_history""}],
                  ""data"":{""id"":7,""category"":""History"",""amountIndex"":""0"",""type"":1,""generalAgeList"":[1,2],
                            ""buttonImage"":""img/history.png"",""buttonImageTimestamp"":""17"",""description"":""Kings""}}],
                ""package"":[]},
              ""tags"":[{""category_id"":""7,2,7"",""tagName"":""Popular"",""order"":1}]}}");

            var catalog = reply["data"]["data"].ToObject<Catalog>();
            var tags = reply["data"]["tags"].ToObject<List<CategoryTag>>();

            var category = catalog.Items.Single().Data;
            Assert.Equal(7, category.Id);
            Assert.True(category.IsFree);
            Assert.True(category.IsCoreCategory);
            global::Data.ShopItemData item = category;
            Assert.Equal("History", item.GetName());
            Assert.Equal("img/history.png", item.GetMainImagePath());
            Assert.Equal(new List<int> { 1, 2 }, item.GetAgeList());
            Assert.Equal(new List<int> { 7, 2 }, tags.Single().CategoryIds);
        }

        [Fact]
        public void QuestionsReplyBecomesQuestionsWithTheirRing()
        {
            var json = @"[{""category_id"":3,""age_id"":""2"",""time_Allowed"":30,""question"":""2+2?"",
                ""answer1"":""3"",""answer2"":""4"",""answer3"":""5"",""answer4"":""6"",""correct_Answer"":""4"",
                ""questionMasterId"":101,""ascendingPriority"":2,""ringType"":0},
              {""category_id"":3,""age_id"":""2"",""question"":""Order them"",""questionMasterId"":102,""ringType"":4,
                ""ringJson"":{""options"":[""a"",""b""],""answer"":[1,0]}}]";

            var questions = JsonConvert.DeserializeObject<List<QuestionData>>(json);

            Assert.Equal("4", questions[0].CorrectAnswer);
            Assert.Equal(101, questions[0].QuestionMasterID);
            Assert.Equal(30, questions[0].TimeAllowed);
            Assert.Equal(4, questions[1].RingType);
            Assert.Equal(2, questions[1].RingData.Options.Count);
        }
    }
}
