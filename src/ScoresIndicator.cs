/// <summary>
/// The coin counter of a match scene; it counts like the menu's MoneyIndicator.
/// </summary>
public class ScoresIndicator : MoneyIndicator
{
}
