/*
 * Lists seven analysis kinds, from text to image properties, as plain enum values.
 */
namespace CefImaging
{
    public enum GoogleOcrType
    {
        Text,
        Face,
        Logo,
        Label,
        Landmark,
        SafeSearch,
        ImageProperties,
    }
}
