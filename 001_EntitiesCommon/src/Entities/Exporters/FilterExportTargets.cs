using System.Collections.Generic;
using System.Linq;
using Entities.Animation.ClipPlayer;

namespace Entities.Exporters
{
    public static class FilterExportTargets
    {
        /// <summary>The entities an export of the clip writes: each motion's target the options include.</summary>
        public static List<Entity> GetClipExportedEntities(IClipPlayer clip, IExportOptions options)
        {
            var exposed = options.ToExposedEntityOptions();
            return clip.GetClips()
                .Where(c => c.HasClipExposedEntities(exposed) && c.TryGetMainTargetEntity(out _))
                .Select(c => c.mainTarget.component.entity)
                .Distinct()
                .ToList();
        }
    }
}
