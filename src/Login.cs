/*
 * Turns a username and password into an AuthenticatedUser by checking the credentials, recording a
 * new token for that user, and copying the user and token fields into the result.
 */
using LoginMicroContext.Model;
using LoginMicroContext.Data;

namespace LoginMicroContext
{
    public class Login
    {
        public static AuthenticatedUser UserLogin(string UserName, string Password)
        {
            User User = Operation.AuthenticateUser(UserName, Password);
            if (User != null)
            {
                UserToken UserToken = new UserToken()
                {
                    UserId = User.Id
                };
                // This runs on a separate connection after authentication, with no shared
                // transaction; a null here means the token row was not written.
                UserToken = Operation.AddUserToken(UserToken);
                if (UserToken != null)
                {
                    return new AuthenticatedUser
                    {
                        Id = User.Id,
                        EmployeeId = User.EmployeeId,
                        Username = User.Username,
                        Token = UserToken.Token,
                        Expires = UserToken.Expires
                    };
                }
                else
                    return null;
            }
            else
                return null;
        }

    }
}
