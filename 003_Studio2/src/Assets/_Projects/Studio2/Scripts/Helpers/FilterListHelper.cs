/*
 * Extension methods that order assets, entities, folders, presets, outliner items and search
 * parameters by a name key in which digit runs are zero-padded, so embedded numbers compare by
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Entities;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using JalvorixSession.models;
using GarmeDor.models;
using StudioRuntimes.Utilities;
using Assets.Studio2.Scripts.Views.SceneView;

namespace Studio2.Scripts.Helpers
{
    public static class FilterListHelper
    {
        /// <summary>
        /// Every run of digits is left-padded to 50 characters. For example, "Take 2" and "Take 10"
        /// become keys whose numeric parts have equal width, so the first sorts before the second
        /// instead of after it. Runs longer than 50 digits are left unpadded.
        /// </summary>
        private static string AlphanumericSortDescRegex(string value)
        {
            return Regex.Replace(value, @"\d+", m => m.Value.PadLeft(50, '0'));
        }

        public static IEnumerable<IClipPlayer> AlphanumericSortDescending(this IEnumerable<IClipPlayer> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name));
        }

        public static IEnumerable<Entity> AlphanumericSortDescending(this IEnumerable<Entity> me)
        {
            // Each Entity is cast to SceneElement to read its name. A non-SceneElement entity
            // throws InvalidCastException when the sequence is enumerated.
            return me.OrderBy(x => AlphanumericSortDescRegex(((SceneElement)x).name));
        }

        public static IEnumerable<StudioFolder> AlphanumericSortDescending(this IEnumerable<StudioFolder> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name));
        }

        /// <summary>
        /// Orders by the padded key and then applies Reverse, which buffers the whole sequence and
        /// yields the largest key first.
        /// </summary>
        public static IEnumerable<RmpAssetBase> AlphanumericSortAscending(this IEnumerable<RmpAssetBase> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name)).Reverse();
        }

        public static IEnumerable<RmpAssetBase> AlphanumericSortDescending(this IEnumerable<RmpAssetBase> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name));
        }

        public static IEnumerable<ActorProfilePreset> AlphanumericSortDescending(this IEnumerable<ActorProfilePreset> me)
        {
            // The key comes from PresetData.Name, so a preset whose PresetData is null fails when
            // the sort runs.
            return me.OrderBy(x => AlphanumericSortDescRegex(x.PresetData.Name));
        }

        public static IEnumerable<IMotionLibrarySearchParameter> AlphanumericSortDescending(this IEnumerable<IMotionLibrarySearchParameter> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.GetFilterParameterDisplayName()));
        }

        public static IEnumerable<ISceneOutlinerItem> AlphanumericSortAscending(this IEnumerable<ISceneOutlinerItem> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.Name)).Reverse();
        }
        
        public static IEnumerable<ISceneOutlinerItem> AlphanumericSortDescending(this IEnumerable<ISceneOutlinerItem> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.Name));
        }
    }
}
