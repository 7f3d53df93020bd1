/*
 * Picks a random magic reward name from four effects, each registered once in a MagicSupport built
 * on the grid instance. The name is formatted as "magic_" plus the lowercased effect name.
 */
using System.Collections.Generic;
using System.Linq;
using Norveren.Event;
using Norveren;
using UnityEngine;

using Game.UI;
using Game;

public class RandomGiftMagic
{
	private const string PREFIX_GIFT_NAME = "magic_";

    private MagicSupport _magic;
	private string _giftName;

	public RandomGiftMagic()
	{
		_Initialize();
	}

	private void _Initialize()
	{
		_magic = new MagicSupport(Grid.GetInstance());

		_magic.AddMagic(MagicEffect.Fireball, 1);
		_magic.AddMagic(MagicEffect.Freeze, 1);
		_magic.AddMagic(MagicEffect.Lightning, 1);
		_magic.AddMagic(MagicEffect.Teleport, 1);
	}

	public string GetRandomGift( bool isRepeatLastGift = false ) 
	{
		if (isRepeatLastGift) 
		{
			return _giftName;
		}

		// The first entry after shuffling is kept, so a repeat call returns it, or null if nothing
		// was picked yet.
		List<MagicEffect> _magicNames = _magic.GetAvailableMagic().Keys.ToList();
		_magicNames.Shuffle();

		string _magicNameCorrected = _CorrectGiftName(_magicNames[0].ToString());
		_giftName = string.Format("{0}{1}", PREFIX_GIFT_NAME, _magicNameCorrected);

		return _giftName;
	}

	private string _CorrectGiftName( string magicName ) 
	{
		magicName = magicName.ToLower();

		// Lightning is renamed, so it yields "magic_flash".
		if (magicName.Equals("lightning")) 
		{
			magicName = "flash";
		}

		return magicName;
	}
}
