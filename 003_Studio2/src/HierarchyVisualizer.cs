/*
 * Shows a developer tab that draws the entity hierarchy of the active studio scene as an indented,
 * foldable list with each entity's local position. Update follows the active scene every frame,
 * and Render walks the scene's root entities recursively inside a scroll view.
 */
using System;
using System.Collections.Generic;
using Entities;
using UnityEngine;
using Jalvorix.Configuration;

public class HierarchyVisualizer : MonoBehaviour, IDeveloperGUIWindow
{
    private StudioRuntimes.IStudioScene _targetScene;
    /// <summary>
    /// Guids of expanded entities; an entity's children are drawn only while its guid is in this
    /// list.
    /// </summary>
    List<Guid> foldout = new List<Guid>();
    private Vector2 _scrollPosition;

    private Rect _scrollViewRect = new Rect(0, 0, 600, 400);
    private Vector2 _windowSize = new Vector2(400, 400);


    void Awake()
    {
        if(!SettingsManager.Current.GetValue("FeatureFlags.HierarchyVisualizer", false))
        {
            enabled = false;
            return;
        }
        
        DeveloperGUIWindowManager manager = FindObjectOfType<DeveloperGUIWindowManager>();
        manager.RegisterWindow(this, "Hierarchy");
    }

    void Update()
    {
        var current = StudioRuntimeUnity.sceneManager?.GetActiveIStudioScene();

        if (current != _targetScene)
        {
            _targetScene = current;
        }
    }

    void IDeveloperGUIWindow.Render(Rect drawRect)
    {
        if (_targetScene == null)
        {
            GUI.Label(new Rect(drawRect.x, drawRect.y, 200, 20), "No active scene");
            return;
        }

        Rect size = _scrollViewRect;
        // The content rect's height comes from the previous frame's drawing, because it is updated
        // only after the loop.
        _scrollPosition = GUI.BeginScrollView(drawRect, _scrollPosition, _scrollViewRect);

        for (int i = 0; i < _targetScene.world.RootEntities.Count; i++)
        {
            // Each root starts below the last row drawn for the previous root, plus a 25-pixel
            // gap.
            size.y = RenderHierarchy(_targetScene.world.RootEntities[i], size);
            size.y += 25;
        }

        GUI.EndScrollView();

        _scrollViewRect.height = size.y;
    }

    /// <summary>
    /// Draws one 20-high row, then its children if expanded, and returns the y of the last row
    /// drawn. Rect is a struct, so the 10-pixel indent added below affects only this call's
    /// children, not its siblings.
    /// </summary>
    float RenderHierarchy(Entity entity, Rect drawRect)
    {
        GUI.BeginGroup(new Rect(drawRect.x, drawRect.y, 400, 20));

        bool isFoldout = foldout.Contains(entity.guid);
        // The fold button appears only for entities that have children; clicking it toggles the
        // guid in foldout.
        if (entity.childCount != 0 && GUI.Button(new Rect(0, 0, 20, 20), isFoldout ? "v" : ">"))
        {
            if (isFoldout)
            {
                foldout.Remove(entity.guid);
            }
            else
            {
                foldout.Add(entity.guid);
            }
        }
        GUI.Label(new Rect(30, 0, 370, 20), $"{entity.name} - ({entity.transform.localPosition.X:f3}, {entity.transform.localPosition.Y:f3}, {entity.transform.localPosition.Z:f3})");

        GUI.EndGroup();
        drawRect.x += 10;
        if (foldout.Contains(entity.guid))
        {
            for (int i = 0; i < entity.childCount; i++)
            {
                drawRect.y += 20;
                drawRect.y = RenderHierarchy(entity.GetChild(i), drawRect);
            }
        }

        return drawRect.y;
    }

    Vector2 IDeveloperGUIWindow.GetWindowSize()
    {
        return _windowSize;
    }
}
