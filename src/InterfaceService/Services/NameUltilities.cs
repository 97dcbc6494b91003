using System.Text.RegularExpressions;

namespace InterfaceService.Services
{
    public static class NameUltilities
    {
        // Normalises a typed card name: typographic quotes become plain ones, spaces are folded.
        public static string FixName(string name)
        {
            name = name.Replace('’', '\'').Replace('‘', '\'').Replace('“', '"').Replace('”', '"');
            return Regex.Replace(name, @"\s+", " ").Trim();
        }

        public static string RemoveHtml(string html)
        {
            return System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<.*?>", string.Empty));
        }
    }
}
