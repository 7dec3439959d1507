using System;
using System.Data.SqlClient;
using System.IO;
using LoginMicroContext.Helper;
using Xunit;

namespace LoginMicroContext.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in in-process with src/Data/Schema.sql, points the library at it and adds
    /// one active and one deleted user, both with the password Right-Password.
    /// </summary>
    public class DatabaseFixture
    {
        public static readonly DateTime InsertedOn = new DateTime(2026, 12, 1, 8, 30, 0);

        public DatabaseFixture()
        {
            // Port 0 lets the operating system pick a free port. Start returns the bound port, so
            // the connection string uses the real one.
            int Port = SqlServer.Program.Start(0, new[] { Path.Combine(AppContext.BaseDirectory, "Data", "Schema.sql") });
            Provider.DbConnectionString = string.Format("Data Source=127.0.0.1,{0};User ID=test;Password=test", Port);
            // Anna is active with RoleId 2. Ben is marked deleted, so the tests can check that
            // deleted users are refused even with the right password.
            AddUser(1, 1001, 2, "anna", "key-anna", false);
            AddUser(2, 1002, 3, "ben", "key-ben", true);
        }

        private static void AddUser(long UserId, long EmployeeId, int RoleId, string Username, string HashKey, bool IsDeleted)
        {
            Run("INSERT INTO MDE2User (UserId, EmployeeId, RoleId, Username, HashKey, Password, InsertedOn, IsDeleted) "
                + "VALUES (@UserId, @EmployeeId, @RoleId, @Username, @HashKey, @Password, @InsertedOn, @IsDeleted)",
                new SqlParameter("UserId", UserId),
                new SqlParameter("EmployeeId", EmployeeId),
                new SqlParameter("RoleId", RoleId),
                new SqlParameter("Username", Username),
                new SqlParameter("HashKey", HashKey),
                new SqlParameter("Password", GenericHelper.GetHashedPassword(HashKey, "Right-Password")),
                new SqlParameter("InsertedOn", InsertedOn),
                new SqlParameter("IsDeleted", IsDeleted));
        }

        public static object Run(string CommandText, params SqlParameter[] Parameters)
        {
            using (SqlConnection Connection = new SqlConnection(Provider.DbConnectionString))
            {
                Connection.Open();
                SqlCommand Command = new SqlCommand(CommandText, Connection);
                Command.Parameters.AddRange(Parameters);
                // ExecuteScalar gives null when the statement returns no rows, which is the case
                // for these INSERTs.
                return Command.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// Every class marked [Collection("Database")] shares this single fixture instance, and xunit
    /// runs those classes one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
