// Named by `using Meldaren.Config;` in ApiModel.cs; no type of it is left in the code.
namespace Meldaren.Config
{
}
