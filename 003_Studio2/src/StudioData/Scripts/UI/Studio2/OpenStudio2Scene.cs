/*
 * Sets the shared enabled-view variable to Studio2Scene, which the enum's member order makes 3
 * (Null 0, Add 1, Search 2).
 */
using Studio2.Scripts;
using Studio2.Scripts.DependencyInjection;
using UnityEngine;

public class OpenStudio2Scene : MonoBehaviour
{
    private enum StudioView
    {
        Null,
        Add,
        Search,
        Studio2Scene,
    }
    [SerializeField] EventVariable<int> _enabledView;

    public void OpenScene()
    {
        _enabledView.Value = (int)StudioView.Studio2Scene;
    }
}
