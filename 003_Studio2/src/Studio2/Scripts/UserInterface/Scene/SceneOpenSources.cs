/*
 * Where a scene open was started from; UNKNOWN (0) is also the value of an unset field.
 */
using UnityEngine;

public enum SceneOpenSources
{
    UNKNOWN = 0,
    HEADER_SCENE_TAB = 1,
    NEW_SCENE  = 2,
    COPY_SCENE = 3,
    HOME_RECENT_SCENES = 4,
    PROJECTS_VIEW = 5,
    SINGLE_PROJECT_VIEW = 6,
    SAMPLE_SCENES = 7,
    REFRESH_SCENE = 8,
}
