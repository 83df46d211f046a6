namespace Studio2.Scripts.UI.Elements
{
    /// <summary>
    /// The informational popups that open in the generic popup panel.
    /// </summary>
    public enum GenericPopups
    {
        SMARTGLOVES_SANE_INFO = 0,
    }
}
