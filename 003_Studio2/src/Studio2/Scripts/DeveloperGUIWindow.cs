/*
 * Contract for a developer GUI window that reports a size and draws itself into a given rectangle.
 */
using UnityEngine;

public interface IDeveloperGUIWindow
{
	Vector2 GetWindowSize();

	void Render(Rect windowRect);
}
