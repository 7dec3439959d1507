/*
 * Takes a username, password and optional port from the command line and points the shared
 * connection string at that local port. It then signs in and prints the signed-in user's details
 * and role, or prints a failure message when sign-in returns null.
 */
using System;
using LoginMicroContext;
using LoginMicroContext.Data;
using LoginMicroContext.Helper;
using LoginMicroContext.Model;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// dotnet run --project example -- USERNAME PASSWORD [PORT]: signs in against the SQL Server stand-in
        /// on 127.0.0.1,PORT (default 14330) and prints the token and the user's role.
        /// </summary>
        public static void Main(string[] Args)
        {
            // Only the port is optional; the first two arguments are read without a length check.
            string Port = Args.Length > 2 ? Args[2] : "14330";
            // Set before signing in, because later calls read this static value.
            Provider.DbConnectionString = string.Format("Data Source=127.0.0.1,{0};User ID=example;Password=example", Port);

            AuthenticatedUser AuthenticatedUser = Login.UserLogin(Args[0], Args[1]);
            if (AuthenticatedUser == null)
            {
                Console.WriteLine("Login failed for {0}.", Args[0]);
                return;
            }
            Console.WriteLine("UserId: {0}", AuthenticatedUser.Id);
            Console.WriteLine("EmployeeId: {0}", AuthenticatedUser.EmployeeId);
            Console.WriteLine("Username: {0}", AuthenticatedUser.Username);
            Console.WriteLine("Token: {0}", AuthenticatedUser.Token);
            // Expires is read as Unix milliseconds and printed both raw and as a UTC timestamp.
            Console.WriteLine("Expires: {0} ({1:u})", AuthenticatedUser.Expires, DateTimeOffset.FromUnixTimeMilliseconds(AuthenticatedUser.Expires));

            User User = Operation.GetUserForUserId(AuthenticatedUser.Id);
            Console.WriteLine("RoleId: {0}", User.RoleId);
        }
    }
}
