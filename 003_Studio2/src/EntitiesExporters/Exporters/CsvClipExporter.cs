/*
 * Writes sampled motion as a CSV table. The header is "time" followed by seven columns per bone
 * (px, py, pz, rx, ry, rz, rw), and each frame gives one row with its time and each bone's local
 * position and quaternion. The header and the rows both walk motion.Bones in the same order, which
 * keeps the columns aligned.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using Entities.Exporters;
using EntitiesExporters.Helper;

namespace EntitiesExporters.Exporters
{
    /// <summary>A table: a row per frame with its time, then each bone's local position and rotation.</summary>
    public class CsvClipExporter : EntitiesExporter
    {
        protected override string Extension => ".csv";

        protected override void Write(string path, ExportedMotion motion, IExportOptions options)
        {
            var c = CultureInfo.InvariantCulture;
            var text = new StringBuilder("time");
            foreach (var bone in motion.Bones)
                text.Append(string.Concat(new[] { "px", "py", "pz", "rx", "ry", "rz", "rw" }.Select(k => $",{bone.Name}.{k}")));
            text.Append('\n');
            for (var frame = 0; frame < motion.FrameCount; frame++)
            {
                // The time is offset by StartSeconds; for example, frame 3 at 30 fps with a 2 s
                // start prints 2.1.
                text.Append((motion.StartSeconds + motion.GetFrameSeconds(frame)).ToString("0.######", c));
                foreach (var bone in motion.Bones)
                {
                    var p = bone.Positions[frame];
                    var r = bone.Rotations[frame];
                    // The "R" round-trip format keeps full float precision, unlike the time
                    // column, which is cut to six decimals.
                    text.Append(string.Concat(new[] { p.X, p.Y, p.Z, r.X, r.Y, r.Z, r.W }.Select(v => "," + v.ToString("R", c))));
                }
                text.Append('\n');
            }
            File.WriteAllText(path, text.ToString());
        }
    }
}
