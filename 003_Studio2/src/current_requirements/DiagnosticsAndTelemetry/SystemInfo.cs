/*
 * Plain settable record of operating system, screen resolution and DPI, with nothing validated.
 */
namespace Studio2.Scripts.Managers
{
    public class SystemInfo
    {
        public string OperatingSystem { get; set; }

        public int CurrentResolutionHeight { get; set; }
        public int CurrentResolutionWidth { get; set; }
        public float Dpi { get; set; }

    }
}
