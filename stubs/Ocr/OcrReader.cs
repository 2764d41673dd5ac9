// Stand-in for the cloud OCR service (the image analysis that CefImaging.GoogleOcrType names),
// which cannot be had here and which no served package provides. It reads no text: every image
// gives an empty string, so an OCR extract area yields no data. Compiled into Cef.
namespace CefImaging.ExtractOCR
{
    internal static class OcrReader
    {
        /// <summary>
        /// The text in the image, read in the language (for example "EN"): none here.
        /// </summary>
        public static string ReadText(string imagePath, string language)
        {
            return string.Empty;
        }
    }
}
