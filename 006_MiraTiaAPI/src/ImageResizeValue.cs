/*
 * Names five image resize options, each backed by an integer from zero to four.
 */
namespace MiraTia.API
{
    public enum ImageResizeValue
    {
        IMGRESIZE_NONE = 0,		// No resizing
        IMGRESIZE_SMALLER = 1,
        IMGRESIZE_SMALL = 2,
        IMGRESIZE_MEDIUM = 3,
        IMGRESIZE_LARGE = 4
    }
}
