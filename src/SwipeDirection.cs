/// <summary>
/// The way the main menu's hero carousel is swiped: the hero panel and the background parallax
/// both follow it.
/// </summary>
public enum SwipeDirection
{
	Left,
	Right
}
