/*
 * Exposes the signed-in user, a signed-in flag and the sign-in event.
 */
using System;
using JalvorixSession.models;

namespace StudioRuntimes.Login
{
    public interface ILoginAPI
    {
        event EventHandler onUserLoginSuccess;
        StudioUser user { get; }
        bool isSignedIn { get; }
    }
}
