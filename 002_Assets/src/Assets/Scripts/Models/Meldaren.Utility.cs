// Named by `using Meldaren.Utility;` in GoldenQuestionModel.cs; no type of it is left in the code.
namespace Meldaren.Utility
{
}
