/*
 * Shows or hides the left panel container; showing it also sets its sizeDelta to (0,-60) and its
 * anchoredPosition to (0,-30).
 */
using UnityEngine;

public class Studio2SceneController : MonoBehaviour
{
    public GameObject leftPanelContainer;


    public void LoadSceneUI()
    {
        leftPanelContainer.gameObject.SetActive(true);

        RectTransform leftPanelRect =  UnityHelper.GetRectTransform(leftPanelContainer);

        leftPanelRect.sizeDelta = new Vector2(0,-60);
        leftPanelRect.anchoredPosition = new Vector2(0,-30);
    }

    public void UnloadSceneUI()
    {
        leftPanelContainer.gameObject.SetActive(false);
    }
}
