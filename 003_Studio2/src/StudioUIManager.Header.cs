using System;
using UnityEngine;

public static partial class StudioUIManager
{
    private static Texture2D _loggedInUserAvatar;

    /// <summary>Raised when the logged-in user's avatar picture changes; the header redraws its user icon.</summary>
    public static event EventHandler onUserAvatarUpdated;

    /// <summary>The logged-in user's avatar picture, or null while none is known (the header then shows its default icon).</summary>
    public static Texture2D GetLoggedInUserAvatar()
    {
        return _loggedInUserAvatar;
    }

    /// <summary>Shows or hides the foot-lock gizmos of the locomotion filter, kept in the player prefs.</summary>
    public static void ToggleLocomotionGizmosState()
    {
        var footLockGizmos = StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown;
        footLockGizmos.Value = !footLockGizmos.Value;
        StudioRuntimeUnity.playerPrefs.Save();
    }
}
