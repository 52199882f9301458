// Named by `using Meldaren.VirtualBoard;` in GoldenQuestionIntroView.cs; no type of it is left in the code.
namespace Meldaren.VirtualBoard
{
}
