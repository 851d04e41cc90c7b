namespace VisuPress.Authentication
{
    /// <summary>
    /// The user signed in at the database server, handed to the server-backed master data
    /// collection; the program signs in no user and passes null.
    /// </summary>
    public class UserModel
    {
    }
}
