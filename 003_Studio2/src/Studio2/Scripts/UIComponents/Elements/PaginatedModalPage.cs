using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    /// <summary>One page of a paginated modal: the name analytics know it by and the page its button opens.</summary>
    [Serializable]
    public class PaginatedModalPage
    {
        [SerializeField]
        private string mixpanelName;

        [SerializeField]
        private string url;

        public string MixpanelName => mixpanelName;

        public string GetUrl() => url;
    }
}
