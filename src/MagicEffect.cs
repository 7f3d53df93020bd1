/// <summary>
/// The spells a side can cast. None means no spell is being cast. The names are also used as
/// text: OnlineHandlerMagic builds "Send" + name + "MagicRequest" and the "magic_" + name stock
/// keys from them.
/// </summary>
public enum MagicEffect
{
    None = 0,
    Fireball,
    Freeze,
    Lightning,
    Teleport
}
