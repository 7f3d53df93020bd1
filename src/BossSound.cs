using UnityEngine;

/// <summary>
/// Plays a boss's sounds, taken from the sound packet of its prefab type. Each sound gets its own
/// BossSoundPlayer, which removes itself when the clip ends.
/// </summary>
public class BossSound {

	private IBossSoundPacket _soundPacket;

	public BossSound (int typePrefab) {
		_soundPacket = new UnitFactory ().GetBossSoundPacketByTypePrefab (typePrefab);
	}

	public void PlaySoundAppear () {
		_PlaySound (_soundPacket.GetSoundAppearAnimation ());
	}

	public void PlaySoundDisappear () {
		_PlaySound (_soundPacket.GetSoundDisappearAnimation ());
	}

	public void PlaySoundAttack () {
		_PlaySound (_soundPacket.GetSoundAttackAnimation ());
	}

	public void PlaySoundIdle () {
		_PlaySound (_soundPacket.GetSoundIdleAnimation ());
	}

	public void PlaySoundSpawnBarrier () {
		_PlaySound (_soundPacket.GetSoundSpawnBarrier ());
	}

	public void PlaySoundSpawnItem () {
		_PlaySound (_soundPacket.GetSoundSpawnItem ());
	}

	public void PlaySoundDamage () {
		_PlaySound (_soundPacket.GetSoundDamage ());
	}

	private void _PlaySound (AudioClip clip) {
		// The AudioSource goes on first: BossSoundPlayer takes it in Awake.
		GameObject soundObject = new GameObject ("BossSoundPlayer");
		soundObject.AddComponent<AudioSource> ();
		soundObject.AddComponent<BossSoundPlayer> ().Play (clip);
	}
}
