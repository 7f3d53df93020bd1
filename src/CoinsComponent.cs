using UnityEngine;

/// <summary>
/// Компонент монетки. Для труса чека.
/// </summary>
public class CoinsComponent : MonoBehaviour {

	/// <summary>
	/// Флаг: можно ли подбрасывать в небо монетку.
	/// </summary>
	private bool _canShake;

	/// <summary>
	/// Старт.
	/// </summary>
	private void Start () {
		// Each coin lives for 3.5 seconds from Start and then destroys itself.
		Invoke("_DestroyCoinsPrefab", 3.5f);
		Invoke("_ShakeCoins",0);
	}
	
	/// <summary>
	/// Обработчик кадра.
	/// </summary>
	private void Update () {
		if (_canShake) {
			// The coin rises 0.1 units per second while it lives, about 0.35 units in total.
			transform.Translate(Vector3.up*Time.deltaTime*0.1f);		
		}
	}

	/// <summary>
	/// Подбивка к небу.
	/// </summary>
	private void _ShakeCoins () {
		_canShake = true;
	}

	/// <summary>
	/// Уничтожение префаба.
	/// </summary>
	private void _DestroyCoinsPrefab() {
		Destroy(gameObject);
	}

}
