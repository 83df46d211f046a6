/*
 * Stores a chosen help article and opens its page. The URL is the string GetDescription returns
 * for the article enum value. The click is reported to the tracking manager before the URL is
 * opened.
 */
using Entities.Extensions;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.UI;
using UnityEngine;

public class HelpLink : SerializedPropertyBase
{
    [Header("Choose help article")]
    [SerializeField] private HelpArticles helpArticle;
    /// <summary>
    /// Display texts set in the inspector; other scripts only read them through the properties
    /// below.
    /// </summary>
    [SerializeField] private string _helpText = "Need help?";
    public string HelpText => _helpText;
    [SerializeField] private string _linkText = "Read our guide";
    public string LinkText => _linkText;

    public void SetHelpArticle(HelpArticles article)
    {
        helpArticle = article;
    }

    public static string GetUrl(HelpArticles helpArticle)
    {
        return helpArticle.GetDescription();
    }

    public static void OpenHelpArticle(HelpArticles helpArticle)
    {
        string url = GetUrl(helpArticle);

        StudioRuntimeUnity.mixPanelTrackingManager.TrackHelpLinkClicked(helpArticle, url);
        Assets.Studio2.Scripts.Views.SceneView.UI.UrlHyperlink.OpenUrl(url);
    }

    /// <summary>
    /// Parameterless instance wrapper around the static OpenHelpArticle, using this object's
    /// serialized article, so a UnityEvent can call it.
    /// </summary>
    public void OpenHelpArticleURL()
    {
        OpenHelpArticle(helpArticle);
    }
}
