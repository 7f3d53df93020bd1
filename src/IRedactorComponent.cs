using System.Collections.Generic;

/// <summary>
/// A panel of the level editor: it shows and edits its part of the level's data.
/// </summary>
public interface IRedactorComponent
{
	void Initialize(Dictionary<string, object> levelData);
}
