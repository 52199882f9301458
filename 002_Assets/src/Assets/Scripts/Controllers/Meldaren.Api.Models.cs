// Named by `using Meldaren.Api.Models;` in PlayersController.cs; no type of it is left in the code.
namespace Meldaren.Api.Models
{
}
