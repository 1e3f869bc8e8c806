namespace TELNERIO.Domain
{
    /// <summary>
    /// The logged-in user, set by the host application.
    /// </summary>
    public class LoginUserModel
    {
        /// <summary>
        /// Phone of the logged-in user; OpenIds are stored per phone.
        /// </summary>
        public static string phone;
    }
}
