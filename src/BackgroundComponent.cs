/*
 * Animates the menu background when the chosen race changes. On start it fades in the panel for
 * the player's race over swipeTime seconds. On each swipe, Animate points every parallax layer in
 * the swipe's direction and scrolls them for swipeTime seconds. It then cross-fades the iron and
 * papirus panels and speeds up every cloud. The cross-fade runs two iTween value tweens whose
 * per-frame callbacks write alpha into the panels held in _panelToShow and _panelToHide, so those
 * fields link ChangeBackgrounds to its two update methods.
 */
using System.Collections.Generic;

using Norveren;

using Game;

using UnityEngine;

public class BackgroundComponent : SceneComponent
{
	public List<BackgroundParallaxComponent> parallaxLayers;
	public UIPanel	ironBackgroundPanel;
	public UIPanel	papirusBackgroundPanel;
	public List<CloudComponent> clouds;

	UIPanel _panelToShow;
	UIPanel _panelToHide;

	public float swipeTime = 0.3f;
	public float backgroundChangeSpeed = 1.0f;
	public float cloudAccelerationSpeed = 4.0f;
	public float cloudAccelerationDuration = 1.0f;

	public override void OnStart ()
	{
		base.OnStart ();

		World.Race openedChapterRace = World.GetPlayerRace();

		SwitchGraphicsByRace(openedChapterRace, swipeTime);
	}

	public void Animate(SwipeDirection direction, World.Race newRace)
	{
		// The direction is set before scrolling starts, so the layers move the swipe's way from
		// their first scrolled frame.
		ChangeParallaxEffectDirection(direction);

		ActivateParallexEffect(swipeTime);

		SwitchGraphicsByRace(newRace, backgroundChangeSpeed);

		AccelerateClouds(cloudAccelerationSpeed, cloudAccelerationDuration);
	}

	private void ChangeParallaxEffectDirection(SwipeDirection scrollingDirection)
	{
		foreach (BackgroundParallaxComponent parallaxComponent in parallaxLayers) 
		{
			parallaxComponent.ChangeScrollingDirection(scrollingDirection);
		}
	}

	private void ActivateParallexEffect(float seconds)
	{
		foreach (BackgroundParallaxComponent parallaxComponent in parallaxLayers) 
		{
			parallaxComponent.ScrollForSeconds(seconds);
		}
	}

	/// <summary>
	/// Races other than IRON and PAPIRUS leave both panels as they are.
	/// </summary>
	private void SwitchGraphicsByRace(World.Race race, float time)
	{
		if(race == World.Race.IRON)
		{
			ChangeGraphicsToIron(time);
		}
		else if(race == World.Race.PAPIRUS)
		{
			ChangeGraphicsToPapirus(time);
		}
	}
	
	private void AccelerateClouds(float speed, float duration)
	{
		foreach (CloudComponent cloudComponent in clouds) 
		{
			cloudComponent.Accelerate(speed, duration);
		}
	}

	public void ChangeGraphicsToIron(float time)
	{
		ChangeBackgrounds(ironBackgroundPanel, papirusBackgroundPanel, time);
	}
	
	public void ChangeGraphicsToPapirus(float time)
	{
		ChangeBackgrounds(papirusBackgroundPanel, ironBackgroundPanel, time);
	}

	private void ChangeBackgrounds(UIPanel panelToShow, UIPanel panelToHide, float time)
	{
		// Both tweens share this name, so stopping it halts any fade still running before the new
		// pair starts. Each tween begins from the panel's current alpha, so an interrupted fade
		// carries on smoothly: an iron panel at 0.4 rises from 0.4 to 1 over time seconds.
		iTween.StopByName("backgroundChange");
		
		iTween.ValueTo(gameObject, iTween.Hash(
			"name",		"backgroundChange",
			"from",		panelToShow.alpha,
			"to",		1.0f,
			"time",		time,
			"onupdate",	"panelToShowAlphaUpdate"));	

		iTween.ValueTo(gameObject, iTween.Hash(
			"name",		"backgroundChange",
			"from",		panelToHide.alpha,
			"to",		0f,
			"time",		time,
			"onupdate",	"panelToHideAlphaUpdate"));		

		// The onupdate callbacks read these fields, which is how each running tween knows which
		// panel to write to.
		_panelToShow = panelToShow;
		_panelToHide = panelToHide;
	}

	private void panelToShowAlphaUpdate(float newAlpha)
	{
		_panelToShow.alpha = newAlpha;
	}

	private void panelToHideAlphaUpdate(float newAlpha)
	{
		_panelToHide.alpha = newAlpha;
	}
}
