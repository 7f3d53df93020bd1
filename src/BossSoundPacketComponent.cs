/*
 * Holds a boss's audio clips in public serialized fields and returns them through the
 * IBossSoundPacket getters. Subclasses only mark which boss the clips belong to.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BossSoundPacketComponent : Norveren.SceneComponent, IBossSoundPacket{

	public AudioClip soundAppearAnimation;
	
	public AudioClip soundDisappearAnimation;

	public List<AudioClip> soundAttackAnimation;

	public AudioClip soundIdleAnimation;

	public AudioClip soundSpawnBarrier;

	public AudioClip soundSpawnItem;

	public AudioClip soundDamage;

	public AudioClip GetSoundAppearAnimation() {
		return soundAppearAnimation;
	}
	
	public AudioClip GetSoundDisappearAnimation() {
		return soundDisappearAnimation;
	}
	
	/// <summary>
	/// Shuffles the list in place and returns its first clip, so each attack gets a random clip and
	/// the stored order changes each time.
	/// </summary>
	public AudioClip GetSoundAttackAnimation() {
		soundAttackAnimation.Shuffle ();
		return soundAttackAnimation [0];
	}
	
	public AudioClip GetSoundIdleAnimation() {
		return soundIdleAnimation;
	}
	
	public AudioClip GetSoundSpawnBarrier() {
		return soundSpawnBarrier;
	}
	
	public AudioClip GetSoundSpawnItem() {
		return soundSpawnItem;
	}
	public AudioClip GetSoundDamage() {
		return soundDamage;
	}
}
