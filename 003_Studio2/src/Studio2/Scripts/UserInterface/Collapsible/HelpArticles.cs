/*
 * Lists help topics, each mapped to a web link held in a System.ComponentModel Description
 * attribute. The link is not the enum's value. Reading it needs reflection on the enum field, for
 * example GetField on the enum type followed by a lookup of its DescriptionAttribute. Numbers are
 * explicit and run from 0 to 39 without gaps, so a new topic takes the next number. Changing an
 * existing number changes which topic any stored integer refers to.
 */
using System.ComponentModel;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI
{
	[SerializeField]
	public enum HelpArticles
	{
		/// <summary>
		/// NONE carries no Description, so a link lookup for it finds no attribute, and callers
		/// must handle that case.
		/// </summary>
		NONE = 0,
	
		/// <summary>
		/// Links are plain attribute strings; nothing in this enum checks or builds them.
		/// </summary>
		[Description("https://help.example/hc/en-us/articles/4410479064849-Some-or-all-of-the-sensors-on-the-Smartsuit-Pro-do-not-work")]
		DEVICE_DIAGNOSTICS_BAD_SENSOR_DATA = 1,
	
		[Description("https://help.example/hc/en-us/articles/5142116069393-Setting-up-Smartsuit-Pro-in-Studio")]
		GETTING_STARTED_SMARTSUITPRO = 2,
	
		[Description("https://help.example/hc/en-us/articles/4410409192849-Getting-Started-Smartsuit-Pro-Stand-alone-Glove-Ready-edition")]
		GETTING_STARTED_SMARTSUITPRO_GLOVEREADY = 3,
	
		[Description("https://help.example/hc/en-us/articles/5465900102929-Getting-Started-Setting-up-Smartgloves-in-Studio")]
		GETTING_STARTED_SMARTGLOVES = 4,
	
		[Description("https://help.example/hc/en-us/articles/4418023603345-Getting-Started-Studio")]
		GETTING_STARTED_STUDIO = 5,

		[Description("https://help.example/hc/en-us/articles/5307921088785-Setting-up-Face-Capture-in-Studio")]
		GETTING_STARTED_FACE_CAPTURE = 6,

		[Description("https://help.example/hc/en-us/articles/4410470815761-Most-common-WiFi-Error-Codes")]
		WIFI_ERROR_CODES = 7,

		[Description("https://help.example/hc/en-us/articles/4410470876689-Smartsuit-Pro-is-not-appearing-in-Studio-General")]
		WIFI_NOT_APPEARING_GENERAL = 8,

		[Description("https://help.example/hc/en-us/articles/4410462924433-Smartsuit-Pro-is-not-appearing-in-Studio-Firewall")]
		WIFI_NOT_APPEARING_FIREWALL = 9,

		[Description("https://help.example/hc/en-us/articles/4410479099665-Wifi-settings-fail-to-apply-to-Smartsuit-Pro")]
		WIFI_SETTINGS_APPLY_FAILED = 10,

		/// <summary>
		/// Some entries use a short link on a different host from the help-center ones; the enum
		/// treats both kinds alike.
		/// </summary>
		[Description("https://go.example/3soYeM1")]
		YOUTUBE_CLEANUP_FILTERS_ESSENTIALS = 11,

		/// <summary>
		/// This link and a few others point at a help-center section rather than at a single
		/// article.
		/// </summary>
		[Description("https://help.example/hc/en-us/sections/4410470810897-WiFi")]
		WIFI_SECTION = 12,

		[Description("https://go.example/3eDvsnC")]
		CALIBRATION_GUIDE = 13,

		[Description("https://go.example/3q3tArH")]
		ACTOR_PROFILE_SETUP = 14,

		[Description("https://go.example/3zLrdgh")]
		GOLEM_TUTORIAL = 15,

		/// <summary>
		/// Several later links carry only a numeric article id, with no title slug.
		/// </summary>
		[Description("https://help.example/hc/en-us/articles/14475668480529")]
		IMPORT_CHARACTER_GUIDE = 16,

		[Description("https://help.example/hc/en-us/articles/14843726304657")]
		RETARGETING_GUIDE = 17,

		[Description("https://help.example/hc/en-us/articles/9738087323025-Studio-Command-API")]
		COMMAND_API_DOCUMENTATION = 18,

		[Description("https://help.example/hc/en-us/articles/9277424859153")]
		USER_ROLES_FAQ = 19,

		[Description("https://help.example/hc/en-us/sections/4418110890385")]
		FIRMWARE_RELEASE_NOTES_SMARTGLOVES = 20,

		[Description("https://help.example/hc/en-us/sections/4414316919057")]
		FIRMWARE_RELEASE_NOTES_SMARTSUIT = 21,

		/// <summary>
		/// Points at the help-center root, not at an article.
		/// </summary>
		[Description("https://help.example/hc/en-us")]
		HELP_CENTER_HOME = 22,
	
		[Description("https://go.example/report_a_bug")]
		HELP_CENTER_NEW_REQUEST = 23,
	
		[Description("https://go.example/3HIl9bj")]
		VIDEO_TUTORIAL = 24,
	
		[Description("https://go.example/discord")]
		DISCORD = 25,
	
		[Description("https://ideas.example/roadmap/tabs/6-ideas")]
		PRODUCTBOARD = 26,

		[Description("https://help.example/hc/en-us/articles/14897573141009")]
		OFFLINE_MODE_INFO = 27,
	
		[Description("https://help.example/hc/en-us/sections/4418128527633-Studio-Guides")]
		JALVORIX_STUDIO_GUIDES = 28,

		[Description("https://help.example/hc/en-us/articles/14905272191505")]
		UDP_TRIGGER_MESSAGES_DOCUMENTATION = 29,

		[Description("http://go.example/3sDmeyN")]
		VIRTUAL_PRODUCTION_SETUP_GUIDES = 30,

		[Description("https://go.example/coil")]
		COIL_PRO_SETUP_GUIDE = 31,

		[Description("https://help.example/hc/en-us/articles/15599874566161-Smartsuit-Pro-Bootloader-Mode-Process-Guide")]
		DEVICE_IN_BOOTLOADER_GUIDE = 32,

		[Description("https://help.example/hc/en-us/sections/21416327437201-Device-Firmware-Release-Notes")]
		FIRMWARE_RELEASE_NOTES_COIL_PRO = 33,

		[Description("https://go.example/41Nrk9i")]
		COIL_PRO_CALIBRATION_GUIDE = 34,

		[Description("https://go.example/49B6fkx")]
		COIL_PRO_TROUBLESHOOTING = 35,

		[Description("https://help.example/hc/en-us/categories/4410420388113-Studio-Live-Plugins")]
		LIVESTREAMING_PLUGIN_GUIDES = 36,

		[Description("https://go.example/41Re2sv")]
		COIL_PRO_GETTING_STARTED_VIDEO = 37,

		[Description("https://go.example/48HDjaH")]
		COIL_PRO_CAPTURE_SPACE = 38,

		/// <summary>
		/// 39 is the highest value in use.
		/// </summary>
		[Description("https://go.example/49KSmjU")]
		COIL_PRO_HELP_SECTION = 39,
	}
}
