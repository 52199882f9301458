// Named by `using Meldaren.GameModelOperations;` in RingDragAndOrderModel.cs; no type of it is left in the code.
namespace Meldaren.GameModelOperations
{
}
