/*
 * Activates the panel whose index equals the given value and hides the others, for example when a
 * tab or dropdown selection changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelContentViewChangeHandler : MonoBehaviour
{
    [SerializeField]
    private List<PanelIndexObject> panels;

    public void Evaluate(int value)
    {
        foreach (PanelIndexObject panel in panels)
        {
            panel.Evaluate(value);
        }
    }

    [System.Serializable]
    public class PanelIndexObject
    {
        [SerializeField]
        private GameObject panel;

        [SerializeField]
        private int index = -1;

        public void Evaluate(int value)
        {
            panel.SetActive(index == value);
            // Turning the panel off and on again makes OnDisable/OnEnable run so child layout
            // groups rebuild. Panels left at index -1 match no non-negative value.
            panel.SetActive(false); // force refresh of layout group
            panel.SetActive(index == value);
        }
    }
}
