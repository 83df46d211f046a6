/*
 * Names LEFT, RIGHT and MIDDLE buttons plus ANY, implicitly numbered zero through three.
 */
namespace Studio.Scripts.Jalvorix.UI.Panels.StudioEvents
{
    public enum InputButton
    {
        LEFT,
        RIGHT,
        MIDDLE,
        ANY
    }
}
