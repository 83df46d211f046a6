/*
 * Outliner item for a generic scene entity that adds nothing to the base item except the
 * GenericEntity element type.
 */
using System;
using EntityTypes.Enums;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UIGenericEntity : BaseSceneOutlinerItem
    {
        public UIGenericEntity(string name, Guid guid) : base(name, guid, SceneElementType.GenericEntity)
        {
        }
    }
}
