/*
 * Declares an empty highlighter component and a bool-carrying UnityEvent subclass marked
 * serializable, so that Unity can store and edit it in the inspector.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Entities;
using Studio2.Scripts.Models;
using Entities.Components;
using StudioRuntimes;
using Studio2.Scripts.Views.DetailsView;
using Entities.ExposedDetails.RootContainers;
using Entities.ExposedDetails.Methods;

namespace Studio2.Scripts.SceneView.UI
{
    public class SelectedEntityHighlighter : MonoBehaviour
    {



    }

    [Serializable]
    public class UnityEventBool : UnityEvent<bool>
    {
    }
}
