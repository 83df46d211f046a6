using System;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.Views.DashboardView;
using StudioRuntimes.Utilities;
using Entities.Extensions;
using GarmeDor.models;

namespace Studio2.Scripts.Utilities
{
    public static class DeeplinkHelper
    {
        private static Enum GetDeeplinkEnum(string deeplink)
        {
            string deeplinkRoot = RmpPromoTileLinkTypes.JalvorixAppDeeplink.GetDescription();
            if(!deeplink.StartsWith(deeplinkRoot))
            {
                throw new InvalidOperationException("Deeplink does not start with "+ deeplinkRoot + ": " + deeplink);
            }

            //Strip the root from the URL, we know what it is at this point
            deeplink = deeplink.Remove(0, deeplinkRoot.Length);

            //Lowercase the string, we don't care about capitals with deeplinks
            deeplink = deeplink.ToLowerInvariant();

            //Replace dashes with spaces so we can parse words on a 1:1 basis if they wanted words to be strung together
            deeplink = deeplink.Replace('-', ' ');

            //Convert the root deeplink portion to an enum that we can use
            string[] splitDeeplink = deeplink.Split('/');
            switch(splitDeeplink[0])
            {
                case "dashboard":
                    return DeeplinkPathToDashboardPanel(splitDeeplink[1]);
                case "helparticles":
                    return DeeplinkPathToHelpArticle(splitDeeplink[1]);
                default:
                    throw new NotImplementedException("Deeplink path could not be resolved: " + splitDeeplink[0]);
            }
        }

        private static DashboardPanelsEnum DeeplinkPathToDashboardPanel(string path)
        {
            //Cross reference each portion of the deeplink with the enum selection string to verify and tie it back to the enum
            foreach(DashboardPanelsEnum enumValue in Enum.GetValues(typeof(DashboardPanelsEnum)))
            {
                if(string.Equals(enumValue.GetDescription(), path, StringComparison.OrdinalIgnoreCase))
                {
                    return enumValue;
                }
            }

            throw new NotImplementedException("Deeplink path could not be resolved to a DashboardPanelsEnum: " + path);
        }

        private static HelpArticles DeeplinkPathToHelpArticle(string path)
        {
            //Cross reference each portion of the deeplink with the enum selection string to verify and tie it back to the enum
            foreach(HelpArticles enumValue in Enum.GetValues(typeof(HelpArticles)))
            {
                if(string.Equals(enumValue.ToString().Replace('_', ' '), path.Replace('_', ' '), StringComparison.OrdinalIgnoreCase))
                {
                    return enumValue;
                }
            }

            throw new NotImplementedException("Deeplink path could not be resolved to a HelpArticles: " + path);
        }

        public static void OpenDeeplink(Enum deeplinkEnum)
        {
            //Determine which enum the root deeplink resolved to and action it appropriately
            switch(deeplinkEnum)
            {
                //Open the specified dashboard panel
                case DashboardPanelsEnum value:
                    StudioUIManager.uiContextManager.SetDashboardPanel(value);
                    break;
                //Open the specified help article
                case HelpArticles value:
                    HelpLink.OpenHelpArticle(value);
                    break;
                default:
                    throw new NotImplementedException(deeplinkEnum.GetType().ToString());
            }
        }

        public static string OpenDeeplink(this RmpPromoTile promoTile)
        {
            if(promoTile.GetLinkType() != RmpPromoTileLinkTypes.JalvorixAppDeeplink)
            {
                throw new InvalidOperationException($"Link type is {promoTile.GetLinkType()}, expected {RmpPromoTileLinkTypes.JalvorixAppDeeplink}");
            }

            Enum deepLinkEnum = GetDeeplinkEnum(promoTile.Link);

            OpenDeeplink(deepLinkEnum);

            return deepLinkEnum.GetDescription();
        }
    }
}
