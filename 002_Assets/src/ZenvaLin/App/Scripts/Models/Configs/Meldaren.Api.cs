// Named by `using Meldaren.Api;` in GlobalConfigModel.cs; no type of it is left in the code.
namespace Meldaren.Api
{
}
