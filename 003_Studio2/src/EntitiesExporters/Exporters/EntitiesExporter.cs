/*
 * Base of the clip exporters: ForFormat picks a subclass for each ExportFormats value, and Export
 * runs the shared pipeline. Export resolves each requested clip GUID to a clip player and samples
 * all their clips into one ExportedMotion, taking the root name from the first player. It then
 * reports half progress, picks an output path, calls the subclass's Write and reports completion.
 * Subclasses provide only the file extension and the writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Entities;
using Entities.Animation.ClipPlayer;
using Entities.Exporters;
using Entities.Persistence;
using EntitiesExporters.Helper;

namespace EntitiesExporters.Exporters
{
    /// <summary>Writes the clips an export option names to one file of the exporter's format.</summary>
    public abstract class EntitiesExporter
    {
        protected abstract string Extension { get; }

        public static EntitiesExporter ForFormat(ExportFormats format) => format switch
        {
            ExportFormats.Fbx => new FbxClipExporter(),
            ExportFormats.Bvh => new BvhClipExporter(),
            ExportFormats.Csv => new CsvClipExporter(),
            ExportFormats.Gltf => new GltfClipExporter(),
            _ => throw new NotSupportedException($"Unknown export format {format}")
        };

        /// <summary>Samples the clips and writes the file; returns the path written.</summary>
        public string Export(World world, IExportOptions options, IProgress<float> progress, CancellationToken cancellationToken)
        {
            // A GUID with no matching player in the world aborts the export with ArgumentException
            // before any sampling is done.
            var players = options.ClipGuidsToExport
                .Select(guid => world.GetClipPlayerByID(guid) ?? throw new ArgumentException($"No clip {guid} in the world"))
                .ToList();
            var motion = ExportedMotion.Sample(players.SelectMany(p => p.GetClips()).ToList(), options,
                GetRootName(players[0], options), cancellationToken);
            progress?.Report(0.5f);

            // Checked again after sampling, so a cancellation at this point stops before any file
            // is written.
            cancellationToken.ThrowIfCancellationRequested();
            var path = GetOutputPath(options);
            Write(path, motion, options);
            progress?.Report(1f);
            return path;
        }

        protected abstract void Write(string path, ExportedMotion motion, IExportOptions options);

        /// <summary>The file for the options' name; an existing file is kept (a numbered name is taken) unless override is on.</summary>
        private string GetOutputPath(IExportOptions options)
        {
            var path = Path.Combine(options.ExportDirectory, options.FileName + Extension);
            // Example: with override off and "Take.bvh" present, it tries "Take (1).bvh", then
            // "Take (2).bvh", and so on until a name is free; with override on, the first path is
            // returned unchanged.
            for (var index = 1; !options.OverrideExistingFiles && File.Exists(path); index++)
                path = Path.Combine(options.ExportDirectory, $"{options.FileName} ({index}){Extension}");
            return path;
        }

        private static string GetRootName(IClipPlayer player, IExportOptions options)
        {
            switch (options.RootNodeNaming)
            {
                case ExportRootNodeNaming.ClipName:
                    return player.name;
                case ExportRootNodeNaming.Root:
                    return "Root";
                default:
                    // Default naming uses the name of the first valid clip's main target entity,
                    // and falls back to the player's name when there is no such clip or target.
                    var clip = player.GetFirstValidClip();
                    return clip != null && clip.TryGetMainTargetEntity(out Entity actor) ? actor.name : player.name;
            }
        }
    }
}
