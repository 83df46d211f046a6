/*
 * Places this RectTransform at a position given as fractions of the screen, converted to pixels,
 * divided by an optional scale factor, and keeping its z.
 */
using Studio2.Scripts.DependencyInjection;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class SetRectTransformPosXY : MonoBehaviour
{
    [SerializeField] EventVariable<float> _scaleFactor;
    private RectTransform rect;

    private void Awake()
    {
        rect = UnityHelper.GetRectTransform(this);
    }

    public void SetXY(Vector2 normalizedXY)
    {
        // A missing variable or a zero factor becomes 1, so the division never divides by zero;
        // for example, x 0.5 on a 1920-wide screen with factor 2 gives 480.
        var scaleFactor = _scaleFactor != null ? _scaleFactor.Value : 1f;
        if (scaleFactor == 0)
            scaleFactor = 1f;
        
        rect.localPosition = new Vector3(
                normalizedXY.x * Screen.width / scaleFactor,
                normalizedXY.y * Screen.height / scaleFactor,
                rect.localPosition.z);
    }
}
