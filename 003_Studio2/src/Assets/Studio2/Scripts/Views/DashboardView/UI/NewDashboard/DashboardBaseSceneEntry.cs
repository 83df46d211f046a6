using GarmeDor.models;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    /// <summary>A dashboard tile of one scene: its name and thumbnail, bound to the tile's controls.</summary>
    public abstract class DashboardBaseSceneEntry : DataViewEntryWithProperty<RmpScene>
    {
        protected override string ViewName => value.name;

        public string SceneName => value.name;

        /// <summary>The scene's thumbnail, or null while the scene has none.</summary>
        public Texture2D SceneThumbnail { get; private set; }

        public void SetSceneThumbnail(Texture2D thumbnail)
        {
            SceneThumbnail = thumbnail;
            RaiseOnValueChanged();
        }
    }
}
