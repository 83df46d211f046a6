using Assets.Studio2.Scripts.UI;

namespace Studio2.Scripts.UI.MessageBox
{
    /// <summary>
    /// Texts of one error popup. A value type: the popup's list of known errors hands out copies, so a copy can take
    /// an exception's help link without changing the list, and an unknown code yields empty texts instead of null.
    /// </summary>
    public struct ErrorMessage
    {
        public ErrorCode ErrorCode;
        public string ErrorTitle;
        public string ErrorDescription;
        public string ErrorGuidelines;
        public HelpArticles? HelpArticle;
        public string Url;
        public int UsbResultCode;
    }
}
