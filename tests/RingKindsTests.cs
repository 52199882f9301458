using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;
using Xunit;
using static Meldaren.Tests.Devices;

namespace Meldaren.Tests
{
    // The ring kinds answered by taps, each on one device hosting a local game set up by taps (Devices.StartGame).
    [Collection("Host")]
    public class RingKindsTests
    {
        readonly ServersFixture servers;
        public RingKindsTests(ServersFixture servers) { this.servers = servers; }

        // The slider ring: the slider moved to the right number (its onValueChanged, as the prefab wires it, sends the
        // value to the ring game) and submitted → won, the ring collected, RingAwardView shown.
        [Fact]
        public void SliderRingAnsweredBySlidingCollectsTheRing()
        {
            var scene = StartGame();
            try
            {
                GlobalConfigModel.GlobalConfig.RingsConfig.Probabilities.RemoveAll(p => p.Id != "sliderRange");
                var player = scene.Get<GameModel>().GameData.CurrentPlayer;
                Tap(scene, "SelectQuestionView.ButtonRingQuestionTapped");
                Tap(scene, "SelectBoardTypeView.physicalBoard");
                Tap(scene, "SelectBoardTypeView.ButtonConfirmTapped");
                var rings = (SelectRingQuestionView)Shown(scene, "SelectRingQuestionView");
                Until(scene, () => rings.ButtonBack.enabled, "ring categories");
                Tap(scene, "SelectRingQuestionView.CategoryButtons 0");

                Shown(scene, "RingSliderRangeView", 60);
                var ring = scene.Get<RingSliderRangeModel>().RingData.RingData;
                var answer = ring.Options[ring.Answer[0]];
                Tap(scene, "RingSliderRangeView.sliderRange.slider " + answer);
                Assert.Equal(float.Parse(answer), scene.Get<RingSliderRangeModel>().RingData.SliderValue);
                Tap(scene, "RingSliderRangeView.ButtonSubmitTapped");
                Shown(scene, "RingAwardView");
                Assert.Contains(player.CollectedRings, r => r.Color == Constants.RING_GREEN);
            }
            finally { End(scene); }
        }
    }
}
