/*
 * Builds a Coil Pro's outliner menu: four checkable toggles for visibility, capture space,
 * inversion and custom height, a reset to world origin, and removal. Each entry forwards to the
 * scene presenter with the device's UI item. The checked marks are read from that item when the
 * menu is built.
 */
using System.Collections.Generic;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    /// <summary>Menu of a Coil Pro: visibility, capture space, inversion, custom height, reset, remove.</summary>
    public class CoilProContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly UICoilDevice _uiCoil;

        public CoilProContextMenuBuilder(UICoilDevice uiCoil, IStudioScene activeScene) : base(activeScene)
        {
            _uiCoil = uiCoil;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // Fetched once; every lambda below calls this same presenter instance.
            var presenter = ScenePresenter.instance;
            // The checked states are a snapshot, so a menu built before a toggle shows the old
            // state until it is built again.
            return new List<IContextMenuItem>
            {
                new ContextMenuItem("Show Coil Pro", () => presenter.CoilVisibilityToggleRequest(_uiCoil),
                    isCheckable_: true, isChecked_: _uiCoil.IsVisible),
                new ContextMenuItem("Show capture space", () => presenter.CoilCaptureSpaceVisibilityToggleRequest(_uiCoil),
                    isCheckable_: true, isChecked_: _uiCoil.IsCaptureSpaceVisible),
                new ContextMenuItem("Inverted", () => presenter.CoilInvertToggleRequest(_uiCoil),
                    isCheckable_: true, isChecked_: _uiCoil.IsInverted),
                new ContextMenuItem("Use custom height", () => presenter.CoilToggleUseCustomHeightRequest(_uiCoil),
                    isCheckable_: true, isChecked_: _uiCoil.UsesCustomHeight),
                new ContextMenuItem("Reset to world origin", () => presenter.CoilSetPositionToWorldOrigin(_uiCoil)),
                new ContextMenuDivider(""),
                new ContextMenuItem("Remove from scene", () => presenter.CoilRemoveFromScene(_uiCoil), iconName_: "delete")
            };
        }
    }
}
