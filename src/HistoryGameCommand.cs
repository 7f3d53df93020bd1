using UnityEngine;
using System.Collections;
using Norveren.Event;

/// <summary>
/// After a reconnect, replays what the opponent did while this side was away. Each entry of
/// "history" is a stroke or magic packet as the server would have sent it then.
/// </summary>
public class HistoryGameCommand : GameCommand
{
    public HistoryGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        // The replay is silent and changes no turn; the reconnect code turns the sounds back on
        // and sets the turn from the server once it has the player's info.
        SoundManager.GetInstanse().ForbidToPlaySounds();
        controller.BlockTurn();

        foreach (IDictionary stroke in (IList)packet["history"])
        {
            _ApplyStroke(stroke);
        }

        controller.UnBlockTurn();
        // The next history request asks only for what came after this id.
        controller.SetLastIdHistoty(packet["id_history"].ToString());
        controller.Dispatch(OnlinePlayerController.EVENT_ON_APPLY_OPPONENT_STROKE_AFTER_RECONNECT, new GameEvent());
    }

    /// <summary>
    /// Entries of any other method are skipped.
    /// </summary>
    private void _ApplyStroke (IDictionary stroke)
    {
        var method = stroke["method"].ToString();

        if (method == "stroke")
        {
            new OpponentMoveCommand(stroke, controller);
        } else if (method == "magic")
        {
            new OpponentUseMagicGameCommand(stroke, controller);
        }
    }
}
