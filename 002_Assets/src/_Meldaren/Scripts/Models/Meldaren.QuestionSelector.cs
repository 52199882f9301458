// Named by `using Meldaren.QuestionSelector;` in RingsModel.cs; no type of it is left in the code.
namespace Meldaren.QuestionSelector
{
}
