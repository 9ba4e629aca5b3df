/*
 * Exposes two fixed class-name strings through get-only properties backed by private static fields
 * that no shown code reassigns.
 */
namespace WelvaZa.EnviroCom.Reports
{
    internal static class HtmlHideElementClassNames
    {
        public static string HiddenElement
        {
            get { return _hiddenElement; }
        }

        public static string Element
        {
            get { return _element; }
        }

        private static string _hiddenElement = "hideElement";
        private static string _element = "element";
    }
}
