// Named by `using UI;` in FinalRoundQuestionView.cs; no type of it is left in the code.
namespace UI
{
}
