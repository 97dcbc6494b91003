/*
 * Turns images into strings a page can use as an image source. Raw bytes become a base64 data URI,
 * and a null or empty path becomes the placeholder path.
 */
namespace InterfaceService.Services
{
    public class ImageService : IImageService
    {
        public const string Placeholder = "/images/placeholder.png";

        public string DecodeFileBlogPost(byte[] imageData, string contentType)
        {
            return "data:" + contentType + ";base64," + Convert.ToBase64String(imageData);
        }

        public string DecodeFileBlogUrl(string image)
        {
            return string.IsNullOrEmpty(image) ? Placeholder : image;
        }
    }
}
