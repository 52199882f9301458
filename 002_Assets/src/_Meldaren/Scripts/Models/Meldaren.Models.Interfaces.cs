// Named by `using Meldaren.Models.Interfaces;` in RingsModel.cs; no type of it is left in the code.
namespace Meldaren.Models.Interfaces
{
}
