/*
 * Lets callers switch a serialized TextMeshPro text between bold and normal; Awake logs a warning,
 * with this object as Unity context, when that reference is unset.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using TMPro;
using UnityEngine;

namespace Studio2.Scripts.UI.TextMeshUtilities
{
    public class TextMeshFontAttributesScript : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI textMesh;

        private Serilog.ILogger _logger;

        private void Awake()
        {
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<TextMeshFontAttributesScript>().WithUnityContext(this);
            if (textMesh == null)
            {
                _logger.Warning("TextMesh reference is null in TextMeshFontAttributesScript");
            }
        }

        public void SetBold(bool boldState)
        {
            // Assigning Bold or Normal replaces the whole fontStyle, so any other style on the
            // text, such as italic, is cleared.
            textMesh.fontStyle = boldState ? FontStyles.Bold : FontStyles.Normal;
        }
    }
}
