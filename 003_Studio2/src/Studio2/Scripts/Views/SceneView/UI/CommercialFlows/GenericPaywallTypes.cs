/*
 * Paywall reasons, each except GENERIC carrying a Description with readable feature text that is
 * read through reflection.
 */
using System.ComponentModel;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
	public enum GenericPaywallTypes
	{
		/// <summary>
		/// GENERIC has no Description, so a text lookup for it finds no attribute.
		/// </summary>
		GENERIC = 0,
		[Description("livestreaming")]
		LIVESTREAMING = 1,
		[Description("additional export file formats")]
		EXPORT_FILE_FORMATS = 2,
		[Description("exported skeleton overrides")]
		EXPORT_SKELETON_OVERRIDES = 3,
		[Description("advanced export options")]
		EXPORT_ADVANCED_OPTIONS = 4,
		[Description("Actor presets")]
		ACTOR_PRESETS = 5,
		[Description("Character import")]
		IMPORT_CHARACTER = 6,
		[Description("advanced Command API commands")]
		ADVANCED_COMMAND_API = 7,
		[Description("UDP Trigger Messages")]
		UDP_TRIGGER_MESSAGE = 8,
	}
}
