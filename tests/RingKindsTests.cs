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

        // The drag-and-order ring: each slot's option dragged onto the one holding that slot (they swap), or dropped on
        // its own slot when already there → the right order → won, the ring collected.
        [Fact]
        public void DragAndOrderRingAnsweredByDraggingCollectsTheRing()
        {
            var scene = StartGame();
            try
            {
                // Ring returns the player whose turn it was at the start, so the collected ring is
                // checked on that player even if the turn moves on.
                var player = SpecialJobTests.Ring(scene, "dragAndOrder", "RingDragAndOrderView");
                var data = scene.Get<RingDragAndOrderModel>().RingData;
                // This copy is updated as options are swapped. data.ShuffleDragOptions keeps the
                // order first dealt, so an index into it names a drag widget, not a current slot.
                var slots = data.ShuffleDragOptions.ToList();  // the option each slot holds; option i is DragOptions i
                for (int slot = 0; slot < slots.Count; slot++)
                {
                    var wanted = data.RingData.Options[data.RingData.Answer[slot]];
                    // drag is the widget of the option this slot needs; onto is the widget now in
                    // the slot. When they are equal the option is already there, so it is dropped
                    // on its own DropArea rather than onto itself.
                    int drag = data.ShuffleDragOptions.IndexOf(wanted), onto = data.ShuffleDragOptions.IndexOf(slots[slot]);
                    Tap(scene, $"RingDragAndOrderView.dragAndOrder.DragOptions {drag} onto dragAndOrder." + (drag == onto ? $"DropArea {slot}" : $"DragOptions {onto}"));
                    (slots[slots.IndexOf(wanted)], slots[slot]) = (slots[slot], wanted);
                }
                // Once every slot is placed, DropOptions must read the options in Answer order.
                // For example, Answer 2,0,1 gives Options[2], Options[0], Options[1].
                Assert.Equal(data.RingData.Answer.Select(i => data.RingData.Options[i]), scene.Get<RingDragAndOrderModel>().RingData.DropOptions);
                Tap(scene, "RingDragAndOrderView.ButtonSubmitTapped");
                Shown(scene, "RingAwardView");
                Assert.Contains(player.CollectedRings, r => r.Color == Constants.RING_GREEN);
            }
            finally { End(scene); }
        }

        // The slider ring: the slider moved to the right number (its onValueChanged, as the prefab wires it, sends the
        // value to the ring game) and submitted → won, the ring collected, RingAwardView shown.
        [Fact]
        public void SliderRingAnsweredBySlidingCollectsTheRing()
        {
            var scene = StartGame();
            try
            {
                var player = SpecialJobTests.Ring(scene, "sliderRange", "RingSliderRangeView");
                var ring = scene.Get<RingSliderRangeModel>().RingData.RingData;
                var answer = ring.Options[ring.Answer[0]];
                // The answer option is numeric text. The same string is tapped into the slider and
                // parsed for the check below.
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
