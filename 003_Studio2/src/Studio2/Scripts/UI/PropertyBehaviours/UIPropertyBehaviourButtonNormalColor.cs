/*
 * Applies a Color property to the Button's normal color. ColorBlock is a struct, so it is copied,
 * edited and assigned back for the change to take effect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(Button))]
    public class UIPropertyBehaviourButtonNormalColor : UIPropertyBehaviour
    {
        private Button btn;
        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Color;
            btn = GetComponent<Button>();
            OnReadValueAsColor.AddListener((Color c) => {
                ColorBlock colors = btn.colors;
                colors.normalColor = c;
                btn.colors = colors;
            });
        }
    }
}
