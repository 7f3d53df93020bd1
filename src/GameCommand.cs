using System.Collections;

/// <summary>
/// Base of the handlers of game server packets. A command does all its work in its constructor,
/// so building it is what handles the packet.
/// </summary>
public abstract class GameCommand
{
    protected OnlinePlayerController controller;

    public GameCommand (OnlinePlayerController controller, IDictionary packet)
    {
        this.controller = controller;
    }

    /// <summary>
    /// The JSON of the packet followed by the package separator, the same framing as
    /// ServerInteraction uses, e.g. {"plugin":"Game",...}^.
    /// </summary>
    protected string CreateRequest (IDictionary packet)
    {
        return MiniJSON.Json.Serialize(packet) + controller.GetPackageSeparator();
    }
}
