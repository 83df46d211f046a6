/*
 * Leaves the actor profile preset list unfiltered and unlimited, returning the input sequence
 * itself. The only change it makes is ordering presets by the digit-padded PresetData.Name key,
 * from smallest key to largest.
 */
using Entities.Components;
using Studio2.Scripts.Helpers;
using System.Collections.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class ActorProfilePresetsListRule : FilteredEventListRule<ActorProfilePreset>
    {
        public override IEnumerable<ActorProfilePreset> FilterList(IEnumerable<ActorProfilePreset> listToFilter)
        {
            return listToFilter;
        }

        public override IEnumerable<ActorProfilePreset> LimitList(IEnumerable<ActorProfilePreset> listToLimit)
        {
            return listToLimit;
        }

        public override IEnumerable<ActorProfilePreset> SortList(IEnumerable<ActorProfilePreset> listToSort)
        {
            return listToSort.AlphanumericSortDescending();
        }
    }
}
