/*
 * Classifies a file as an image, a video or some other kind.
 */
namespace Dortenex.M.SiteCore.Integration.Components.Models
{
    public enum MFileType
    {
        Image, 
        Video,
        Other,
    }
}
