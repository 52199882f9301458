/// <summary>
/// Declares an empty abstract base; only concrete subclasses can be instantiated.
/// </summary>
public abstract class BonusGameData { }
