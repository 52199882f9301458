// Named by `using Meldaren.Models.PowerChargeMeter;` in PointsGrabModel.cs; no type of it is left in the code.
namespace Meldaren.Models.PowerChargeMeter
{
}
