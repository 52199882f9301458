// Named by `using Meldaren.Mechanic.Exceptions;` in RingsModel.cs; no type of it is left in the code.
namespace Meldaren.Mechanic.Exceptions
{
}
