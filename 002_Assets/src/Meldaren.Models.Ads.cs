// Named by `using Meldaren.Models.Ads;` in SupportOverlayView.cs; no type of it is left in the code.
namespace Meldaren.Models.Ads
{
}
