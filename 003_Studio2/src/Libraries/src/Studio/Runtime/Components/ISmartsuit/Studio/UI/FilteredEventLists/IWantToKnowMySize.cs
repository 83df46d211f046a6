namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels
{
    /// <summary>
    /// Interface intended as a common identifier for all objects that wish to receive public variable updates for the size they are actually taking on the UI.
    /// </summary>
    public interface IWantToKnowMySize
    {
        public float DesiredLayoutHeight { get; set; }
        public float ActualLayoutHeight  { get; }
    }
}
