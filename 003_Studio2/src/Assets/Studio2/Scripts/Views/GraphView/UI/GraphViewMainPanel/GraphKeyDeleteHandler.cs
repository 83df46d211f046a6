/*
 * Each frame, a Delete key press while the application has focus tells the assigned manager to
 * delete its selected keys.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.GraphView.UI.GraphViewMainPanel
{
    public class GraphKeyDeleteHandler : MonoBehaviour
    {
        [SerializeField] GraphElementsManager graphElementsManager;

        private void Update()
        {
            // GetKeyDown fires only on the press frame, so holding Delete deletes once.
            if (Input.GetKeyDown(KeyCode.Delete) && Application.isFocused)
            {
                graphElementsManager.DeleteSelectedKeys();
            }
        }
    }
}
