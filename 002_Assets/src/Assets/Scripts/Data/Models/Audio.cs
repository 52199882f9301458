// Named by `using Audio;` in AudioModel.cs; no type of it is left in the code.
namespace Audio
{
}
