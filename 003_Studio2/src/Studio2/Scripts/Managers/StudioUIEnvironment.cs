using System;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// The environments a development feature is shown in. None is the god mode: every feature shows.
    /// </summary>
    [Flags]
    public enum StudioUIEnvironment
    {
        None = 0,
        Development = 1,
        DevRelease = 2,
        Staging = 4,
        Production = 8,
    }
}
