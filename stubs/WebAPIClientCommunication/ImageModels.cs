// Small local replacement for the program's database server (which can't be had here): the image
// types of its API, which the program names in aliases only; the customer image is exchanged as PNG
// bytes (CustomerWebAPIClient).
namespace WebAPIClientCommunication
{
    /// <summary>
    /// An image on the database server. The program names it in an alias only and uses none of its
    /// members.
    /// </summary>
    public class Image
    {
    }

    /// <summary>
    /// An image to upload to the database server. The program names it in an alias only and uses none
    /// of its members.
    /// </summary>
    public class UploadImage
    {
    }
}
