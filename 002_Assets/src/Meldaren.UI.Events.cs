// Named by `using Meldaren.UI.Events;` in SupportOverlayView.cs; no type of it is left in the code.
namespace Meldaren.UI.Events
{
}
