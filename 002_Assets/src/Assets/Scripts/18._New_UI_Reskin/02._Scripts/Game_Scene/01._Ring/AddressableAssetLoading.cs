// Named by `using AddressableAssetLoading;` in UIRingAnimation.cs; no type of it is left in the code.
namespace AddressableAssetLoading
{
}
