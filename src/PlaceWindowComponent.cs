/*
 * Computes where a window of the current size must start to sit centred on the screen resolution
 * and passes that top-left point to SetPosition. Awake does this once, using the midpoint of
 * Screen.currentResolution and the current Screen width and height.
 */
using System;
using Norveren;
using UnityEngine;


public class PlaceWindowComponent : SceneComponent
{
    private struct Rect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public const float HALF = 0.5f;

	private void Awake()
	{
		Resolution rez = Screen.currentResolution;
		Vector2 centerWindowPosition = new Vector2 (0.5f*rez.width, 0.5f*rez.height);
		SetWindowInCenterScreen (centerWindowPosition, Screen.width, Screen.height);
	}

    public static Vector2 GetUnionMonitorSize()
    {
        return Vector2.zero;
    }

    public static Vector2 GetWindowPositionInUnionMonitor()
    {
        return Vector2.zero;
    }

    public static IntPtr FindMonitor()
    {
        return IntPtr.Zero;
    }

    public static void SetPosition(int x, int y, int resX = 0, int resY = 0)
    {
    }

    /// <summary>
    /// Sets the window in center screen.
    /// </summary>
    /// <param name="widthWindow">Width window.</param>
    /// <param name="heightWindow">Height window.</param>
    public static void SetWindowInCenterScreen(Vector2 positionCenterMonitor, int widthWindow, int heightWindow)
    {
        // Example: centre (960, 540) with an 800x600 window gives a start point of (560, 240); the
        // int casts truncate half pixels.
        int cordinateXStartWindowInCenter = (int)(positionCenterMonitor.x - HALF * widthWindow);
        int cordinateYStartWindowInCenter = (int)(positionCenterMonitor.y - HALF * heightWindow);
        SetPosition(cordinateXStartWindowInCenter, cordinateYStartWindowInCenter);
    }
}
