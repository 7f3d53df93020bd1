/*
 * Shows boss health by sliding a material's texture offset horizontally.
 */
using UnityEngine;

public class BossHealthbar {

	public const float DELAY_UPDATE = 1f;
	private Material _helthbarMaterial;
	private int _valueFullHealth;

	public BossHealthbar (Material helthbarMaterial, int valueFullHealth) {
		_helthbarMaterial = helthbarMaterial;
		_valueFullHealth = valueFullHealth;
		_helthbarMaterial.mainTextureOffset = Vector2.zero;
	}
	/// <summary>
	/// The x offset runs from 0 at full health to 0.5 at zero; for example, 15 of 20 gives 5/20*0.5
	/// = 0.125.
	/// </summary>
	public void UpdateHealth (int currentHealth) {
		float diff = _valueFullHealth - currentHealth;
		float normax = ((diff/_valueFullHealth)*0.5f);
		_helthbarMaterial.mainTextureOffset = new Vector2 (normax, 0f);

	}
		
}
