/*
 * Keeps one lazily spawned Timer object that survives scene loads, tracks unscaled real time and
 * runs delayed or repeating callbacks. The static accessors spawn it on first use, and each Update
 * refreshes time and deltaTime, then fires the due items in list order.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Tantrum
{
	public class Timer : MonoBehaviour
	{
		[System.Serializable]
		private class InvokableItem
		{
			public InvokableVoid method;
			public bool repeatedly;
			public float delay;
			/// <summary>
			/// Measured on the Time.realtimeSinceStartup clock, not scaled game time.
			/// </summary>
			public float nextInvokeTime;
		}

		public delegate void InvokableVoid();

		private static Timer mInst = null;

		[SerializeField]
		private List<InvokableItem> _invokeItems = new List<InvokableItem>();

		private float _realTime;
		private float _realDelta;

		public static float	time		{ get { if (mInst == null) Spawn(); return mInst._realTime; } }
		public static float	deltaTime	{ get { if (mInst == null) Spawn(); return mInst._realDelta; } }

		/// <summary>
		/// Set when any Timer is destroyed and never reset, so CancelInvoke during teardown returns
		/// instead of spawning a new Timer.
		/// </summary>
		private static bool isZombie;

		private void OnDestroy()
		{
			isZombie = true;
		}

		private static void Spawn()
		{
			GameObject go = new GameObject("Timer");
			DontDestroyOnLoad(go);
			mInst = go.AddComponent<Timer>();
			// Seeding the clock keeps the first deltaTime small rather than equal to the whole
			// time since startup.
			mInst._realTime = Time.realtimeSinceStartup;
		}

		private void Update()
		{
			float rt = Time.realtimeSinceStartup;

			// Deltas are capped at one second, e.g. a 3 s stall reports deltaTime 1.
			_realDelta	= Mathf.Clamp01(rt - _realTime);
			_realTime	= rt;

			for(int i = 0; i < _invokeItems.Count; ++i)
			{
				if(Time.realtimeSinceStartup >= _invokeItems[i].nextInvokeTime)
				{
					InvokableItem item = _invokeItems[i];

					_invokeItems[i].method();

					// The callback may have cancelled itself or other items, in which case index i
					// may no longer hold this item.
					int idx = _invokeItems.IndexOf(item);
					if(idx < 0)
						continue;
					i = idx;

					// Advancing from the scheduled time rather than from now avoids drift. After a
					// long stall the item fires once per frame until it catches up.
					if(_invokeItems[i].repeatedly)
						_invokeItems[i].nextInvokeTime += _invokeItems[i].delay;
					else
						_invokeItems.RemoveAt(i);
				}
			}
		}

		public static void InvokeTimeout(InvokableVoid method, float delay, bool repeatedly = false)
		{
			if(mInst == null)
				Spawn();

			// A negative delay neither runs nor stores the callback.
			if(delay > 0.0f)
			{
				InvokableItem item = new InvokableItem();

				item.method = method;
				item.repeatedly = repeatedly;
				item.delay = delay;
				item.nextInvokeTime = Time.realtimeSinceStartup + delay;

				mInst._invokeItems.Add(item);
			}
			else if(delay == 0)
				method();
		}

		public static void CancelInvoke(InvokableVoid method)
		{
			if(isZombie)
				return;
			if (mInst == null)
				Spawn ();

			// Stepping i back makes the element that shifted into slot i get checked, so every
			// matching item goes. Delegates match on both target and method.
			for(int i = 0; i < mInst._invokeItems.Count; ++i)
				if(mInst._invokeItems[i].method == method)
					mInst._invokeItems.RemoveAt(i--);
		}

		public static double GetUnixTimestamp()
		{
			// Seconds since the Unix epoch in UTC, with a fractional part.
			return (DateTime.UtcNow.Subtract(new DateTime(1970,1,1))).TotalSeconds;
		}
	}
}
