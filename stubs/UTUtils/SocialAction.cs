// Stand-in for the device share-sheet, app-review and store-page plug-ins (UTUtils, UTApps):
// there is no device, so a share is printed and kept, and pages open through Application.OpenURL.
using System.Collections.Generic;
using UnityEngine;

namespace UTUtils
{
    public static class SocialAction
    {
        /// <summary>Every share: the text and the image path (stand-in only).</summary>
        public static readonly List<KeyValuePair<string, string>> Shared = new List<KeyValuePair<string, string>>();
        public static int ReviewRequests;

        public static void ShareMedia(string text, string imagePath)
        {
            Shared.Add(new KeyValuePair<string, string>(text, imagePath));
            System.Console.WriteLine("Share sheet: \"" + text + "\" with " + imagePath);
        }

        public static void RequestAppReview()
        {
            ReviewRequests++;
            System.Console.WriteLine("App review requested");
        }
    }
}

namespace UTApps
{
    public static class OtherApps
    {
        public static void OpenFacebookPage(string pageId) => Application.OpenURL("https://www.facebook.com/" + pageId);
        public static void OpenTwitterPage(string name) => Application.OpenURL("https://twitter.com/" + name);
    }
}
