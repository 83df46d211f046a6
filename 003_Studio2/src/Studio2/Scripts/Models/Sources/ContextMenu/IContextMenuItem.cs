using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models.Sources.ContextMenu
{
    /// <summary>
    /// An entry of a context menu: an action, a submenu or a divider.
    /// </summary>
    public interface IContextMenuItem
    {
        string Name { get; }
        bool CanBeClicked { get; }
        EventList<IContextMenuItem> SubItems { get; }

        /// <summary>Carries out the entry when the user clicks it; false when it cannot be clicked.</summary>
        bool Click();
    }
}
