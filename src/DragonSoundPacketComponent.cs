/// <summary>
/// A boss sound packet component that adds no members of its own.
/// </summary>
public class DragonSoundPacketComponent : BossSoundPacketComponent
{
    public DragonSoundPacketComponent()
    {
    }
}
