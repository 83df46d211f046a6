/*
 * Plain data holder for one timeline layer: its name, capture source, id, color tag, time range
 * and locomotion flags, all as public, mutable fields. The constructor sets every field except
 * clipTimeStart and clipTimeEnd.
 */
using System;
using Studio2.Scripts.UI.ColorManagement;
using Entities.Helper;
using EntityTypes;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class UILayer
    {
        #region Public Variables
        public string name;
        public string captureSource;
        public Guid guid;
        //The layer's start and end time
        public TimeRangeLong range;
        /// <summary>
        /// Not set by the constructor, so both keep TimeLong's default until they are assigned
        /// elsewhere.
        /// </summary>
        public TimeLong clipTimeStart;
        public TimeLong clipTimeEnd;
        public StudioColorTags layerColor;
        /// <summary>
        /// The three locomotion flags are stored exactly as passed; the constructor does not check
        /// them against each other.
        /// </summary>
        public bool hasAnyLocomotionFilter;
        public bool hasLocomotionFilter;
        public bool isLocomotionOn;

        public UILayer(string name, string captureSource, Guid guid, StudioColorTags layerColor, TimeRangeLong range, bool hasAnyLocomotionFilter,
            bool hasLocomotionFilter, bool isLocomotionOn)
        {
            { this.name = name; this.captureSource = captureSource; this.guid = guid; this.layerColor = layerColor; this.range = range; 
                this.hasAnyLocomotionFilter = hasAnyLocomotionFilter; this.hasLocomotionFilter = hasLocomotionFilter;
                this.isLocomotionOn = isLocomotionOn;
            }
        }
        #endregion Public Variables
    }
}
