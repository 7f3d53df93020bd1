using UnityEngine;

/// <summary>
/// Статическая консоль.
/// </summary>
public class StaticConsole : MonoBehaviour {

	/// <summary>
	/// Экземпляр класса консоли.
	/// </summary>
	private static Console _instance;
	/// <summary>
	/// Старт. 
	/// </summary>
	private void Start () {
		// The static instance keeps one console across scenes, however many StaticConsole objects
		// start.
		if (_instance != null) {
			return;
		}
		GameObject gameObject = new GameObject("Console");
		// DontDestroyOnLoad keeps the console alive when scenes change, which makes the static
		// guard above valid.
		DontDestroyOnLoad(gameObject);
		_instance = gameObject.AddComponent<Console>();
	}

}
