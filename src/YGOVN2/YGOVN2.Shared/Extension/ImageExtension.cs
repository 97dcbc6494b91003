namespace YGOVN2.Shared.Extension
{
    /// <summary>
    /// Gives a site-relative path: "a.jpg" becomes "/images/a.jpg".
    /// </summary>
    public static class ImageExtension
    {
        // Card images are served by this site under /images/.
        public static string GetCDNLink(string image) => "/images/" + image;
    }
}
