using UnityEngine;

/// <summary>
/// The sounds of one boss, as UnitFactory hands them out by the boss's prefab type.
/// </summary>
public interface IBossSoundPacket
{
	AudioClip GetSoundAppearAnimation();

	AudioClip GetSoundDisappearAnimation();

	AudioClip GetSoundAttackAnimation();

	AudioClip GetSoundIdleAnimation();

	AudioClip GetSoundSpawnBarrier();

	AudioClip GetSoundSpawnItem();

	AudioClip GetSoundDamage();
}
