/*
 * Settings tabs, a create, update or delete kind, and setting keys numbered in hundreds by group.
 */
namespace Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings
{
    public enum StudioSettingsTabs
    {
        GENERAL = 0,
        SCENE = 1,
        DEVICES = 2,
        API = 3
    }
	
	/// <summary>
	/// UpdateType starts at 1, so default(UpdateType) is not a named member.
	/// </summary>
	public enum UpdateType
	{
		Create = 1,
		Update = 2,
		Delete = 3
	}

    public enum StudioSettingsEnum
	{
		/////// GENERAL PANEL //////
		UI_SCALE = 0,
		CALIBRATION_COUNTDOWN = 100,
		RECORDING_COUNTDOWN = 101,
		AUTO_ENTER_ISOLATION_MODE = 102,
		REINITIALIZE_COIL_ON_CALIBRATION = 103,

        ////// API PANEL ///////
		COMMAND_API_KEY = 200,
		COMMAND_API_PORT = 201,

        ////// DEVICES PANEL ///////
		SENSOR_HUB_PORT = 300,
		SONY_GOLEM_LISTEN_PORTS = 301,
		AUTO_PAIR_CONNECTED_DEVICES = 302,

        ////// SCENE PANEL ///////
		AMBIENT_OCCLUSION = 400,
		MESH_OUTLINE = 401,
		
		/// <summary>
		/// From 500 upward the groups carry no panel heading, but their values still step by
		/// hundreds.
		/// </summary>
		SOUND_ENABLED = 500,
		
		SEND_UDP_TRIGGER_MESSAGES = 600,
		RECEIVE_UDP_TRIGGER_MESSAGES = 601,
		UDP_TRIGGER_MESSAGES_PORT = 602,

		USER_FEEDBACK_ENABLED = 700,
		MEASUREMENT_METRIC = 701,
		ONBOARDING_CONTENT_ENABLED = 800
	}
}
