// Named by `using BonusSelectorAssembly;` in RingDragAndOrderModel.cs; no type of it is left in the code.
namespace BonusSelectorAssembly
{
}
