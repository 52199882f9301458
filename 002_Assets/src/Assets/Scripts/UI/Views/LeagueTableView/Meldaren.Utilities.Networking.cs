// Named by `using Meldaren.Utilities.Networking;` in LeagueTableView.cs; no type of it is left in the code.
namespace Meldaren.Utilities.Networking
{
}
