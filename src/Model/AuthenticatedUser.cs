/*
 * Login result handed to callers; UserLogin fills only Id, EmployeeId, Username, Token and Expires
 * and leaves the rest at their defaults.
 */
namespace LoginMicroContext.Model
{
    public class AuthenticatedUser
    {
        public long Id { get; set; }
        public long EmployeeId { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public long BranchCode { get; set; }
        public string BranchName { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Epoch milliseconds, as set by AddUserToken.
        /// </summary>
        public long Expires { get; set; }
        public bool IsNotificationsEnabled { get; set; }
    }
}
