/*
 * A named preset paired with the type of preset it is.
 */
namespace GarmeDor.models
{
    public class RmpPreset
    {
        public string name { get; set; }
        public RmpPresetType PresetType { get; set; }
    }
}
