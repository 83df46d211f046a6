using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This will show a small 'Developer' window which can display any number of tabs, each showing a different feature
/// </summary>
public class DeveloperGUIWindowManager : MonoBehaviour
{
    //==========================================================================
    //contained structs
    [Serializable]
    public struct Margin
    {
        public float left;
        public float right;
        public float top;
        public float bottom;
        
        public Margin(float left, float right, float top, float bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }
    /// <summary>
    /// Header content and width are built lazily because GUI.skin can only be read inside OnGUI,
    /// while RegisterWindow is usually called from Awake.
    /// </summary>
    private class TabbedWindow
    {
        public string headerString;
        public GUIContent header;
        public float calculatedWidth;
        public IDeveloperGUIWindow instance;


        public TabbedWindow(string header, IDeveloperGUIWindow window)
        {
            this.headerString = header;
            this.instance = window;
        }

        /// <summary>
        /// Runs once per tab, so the cached width is not recalculated if the skin changes later.
        /// </summary>
        public void UpdateGuiContentIfNeeded()
        {
            if (header == null)
            {
                header = new GUIContent(headerString);
                calculatedWidth = GUI.skin.button.CalcSize(header).x;
            }
        }
    }

    //==========================================================================
    //Contained data
    List<TabbedWindow> tabs = new List<TabbedWindow>();

    [SerializeField] bool isCollapsed = true;
    [SerializeField] int activeIndex = -1;
    [SerializeField] private float leftMargin = 15;
    [SerializeField] private float topMargin = 5;
    [SerializeField] private Margin innerMargins = new Margin(10, 10, 10, 10);
    private float titleBarHeight = 18;
    private float tabRowHeight = 20;
    private Vector2 minimisedSize = new Vector2(150, 50);

    private Rect windowRect = new Rect(0, 0, 100, 100);
    private GUIStyle activeTabStyle;    //cached so it is not recreated every frame
    
    //==========================================================================
    //Unity functions
    private void OnGUI()
    {
        if (tabs.Count == 0)
            return; //prevent the UI appearing with no content causing much confusion


        // The active tab takes the button's hover look as its normal look, so it appears
        // highlighted without being clickable.
        if (activeTabStyle == null)
        {
            activeTabStyle = new GUIStyle(GUI.skin.button);
            activeTabStyle.normal = activeTabStyle.hover; //combining the styles so we can show the active tab
        }

        if(isCollapsed)
        {
            windowRect.size = minimisedSize;
            windowRect = GUI.Window(0, windowRect, CollapsedWindowFunction, "Developer Window");
        }
        else
        {
            
            // Width is the sum of the tab widths plus leftMargin on both sides, e.g. tabs of 60,
            // 80 and 70 with the default margin give 210 + 30 = 240.
            float desiredWindowWidth = 0;
            float desiredWindowHeight = 0;
            //calculate the minimum size across the tabs, and the inner margin
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].UpdateGuiContentIfNeeded();
                desiredWindowWidth += tabs[i].calculatedWidth;
            }
            desiredWindowWidth += leftMargin * 2;

            // With the defaults this is 18 + 20 + 5 * 2 = 48.
            desiredWindowHeight = titleBarHeight + tabRowHeight + topMargin * 2;
            // activeIndex starts at -1 (no tab chosen) and is serialized, so it is range-checked
            // before use.
            if (activeIndex >= 0 && activeIndex < tabs.Count)
            {
                Vector2 innerContent = tabs[activeIndex].instance.GetWindowSize();
                // With the defaults and a 480x322 content size: width 480 + 20 + 30 = 530, height
                // 322 + 20 + 10 = 352, so the window height is 18 + 20 + 352 = 390.
                Vector2 inner = new Vector2(
                    innerContent.x + innerMargins.left + innerMargins.right + leftMargin * 2,
                    innerContent.y + innerMargins.top + innerMargins.bottom + topMargin * 2);
                desiredWindowWidth = Mathf.Max(inner.x, desiredWindowWidth);
                desiredWindowHeight = titleBarHeight + tabRowHeight + Mathf.Max(inner.y, desiredWindowHeight);
            }
            
            windowRect.size = new Vector2(desiredWindowWidth, desiredWindowHeight);
            // GUI.Window returns the rect after dragging, so assigning it back keeps the window
            // where the user moved it.
            windowRect = GUI.Window(0, windowRect, WindowFunction, "Developer Window");
        }
    }

    private void CollapsedWindowFunction(int windowID)
    {
        if (GUI.Button(new Rect(0, 0, 20, tabRowHeight), ">"))
        {
            isCollapsed = false;
        }
        
        // Only a 20 pixel strip along the top drags the window; the large width covers the whole
        // title bar.
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
    }
    
    private void WindowFunction(int windowID)
    {
        if (GUI.Button(new Rect(0, 0, 20, tabRowHeight), "<"))
        {
            isCollapsed = true;
        }
        
        float xoffset = leftMargin;
        float yoffset = topMargin + titleBarHeight;
        //render the tabs
        for(int i = 0; i < tabs.Count; i++)
        {
            tabs[i].UpdateGuiContentIfNeeded();
            
            if (activeIndex == i)
            {
                GUI.Label(new Rect(xoffset, yoffset, tabs[i].calculatedWidth, tabRowHeight), tabs[i].header, activeTabStyle);    
            }
            else if (GUI.Button(new Rect(xoffset, yoffset, tabs[i].calculatedWidth, tabRowHeight), tabs[i].header)) //last chance we get for setting the active index after processing the tab layout
                activeIndex = i;

            xoffset += tabs[i].calculatedWidth;
        }
        
        // Content starts below the title bar, tab row and margins, e.g. x = 15 + 10 = 25 and y =
        // 18 + 5 + 20 + 10 = 53 with the defaults.
        if (activeIndex >= 0 && activeIndex < tabs.Count)
        {
            //render the active content
            IDeveloperGUIWindow window = tabs[activeIndex].instance;

            Vector2 size = window.GetWindowSize();
            Rect render = new Rect(
                leftMargin + innerMargins.left, 
                titleBarHeight + topMargin + tabRowHeight + innerMargins.top, 
                size.x, size.y);
            window.Render(render);
        }
        
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
    }

    /// <summary>
    /// Register a window with a provided header
    /// </summary>
    /// <param name="window">The object to render. As we usually call this from awake messages, we suggest having Unity Serialize undefined initial values</param>
    /// <param name="header">The text to display in the header tab</param>
    public void RegisterWindow(IDeveloperGUIWindow window, string header)
    {
        // Tabs appear in registration order and duplicates are not checked.
        tabs.Add(new TabbedWindow(header, window));
    }
}
