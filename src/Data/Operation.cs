/*
 * Reads and writes the user and user-token tables in SQL Server, each method opening its own
 * connection that the using block closes on return. Table and column names from Provider.DBSchema
 * are spliced into the SQL text, while caller values travel as parameters. The two lookups see
 * only rows whose IsDeleted is 0 and map a row through User.ParseFromReader. All three return null
 * when no row matches or the insert does not add exactly one row.
 */
using System;
using System.Data.SqlClient;
using LoginMicroContext.Helper;
using LoginMicroContext.Model;

namespace LoginMicroContext.Data
{
    public class Operation
    {
        public static User AuthenticateUser(string Username, string Password)
        {
            using (SqlConnection Connection = new SqlConnection(Provider.DbConnectionString))
            {
                Connection.Open();

                string CommandText = string.Format(
                    "SELECT {0} FROM {1} WHERE {2} = @Username and {3} = @IsDeleted",
                    "*",
                    Provider.DBSchema.TABLE_USER,
                    Provider.DBSchema.USER_USERNAME,
                    Provider.DBSchema.USER_IS_DELETED
                    );
                SqlCommand Command = new SqlCommand(CommandText, Connection);
                // The timeout is in seconds, so this query may block for up to ten minutes.
                Command.CommandTimeout = 600;
                Command.Parameters.AddWithValue("Username", Username);
                Command.Parameters.AddWithValue("IsDeleted", 0);

                SqlDataReader Reader = Command.ExecuteReader();
                // Only the first matching row is read, so any further undeleted rows with the same
                // username are ignored.
                if (Reader != null && Reader.HasRows)
                {
                    if (Reader.Read())
                    {
                        User NewUser = User.ParseFromReader(Reader);
                        // The stored Password is a Base64 HMAC, so the supplied password is hashed
                        // with that row's own HashKey and compared case-sensitively; a wrong
                        // password returns null just like an unknown username.
                        if (NewUser.Password.Equals(GenericHelper.GetHashedPassword(NewUser.HashKey, Password)))
                            return NewUser;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
        }

        public static User GetUserForUserId(long UserId)
        {
            using (SqlConnection Connection = new SqlConnection(Provider.DbConnectionString))
            {
                Connection.Open();

                string CommandText = string.Format(
                    "SELECT {0} FROM {1} WHERE {2} = @UserId and {3} = @IsDeleted",
                    "*",
                    Provider.DBSchema.TABLE_USER,
                    Provider.DBSchema.USER_ID,
                    Provider.DBSchema.USER_IS_DELETED
                    );
                SqlCommand Command = new SqlCommand(CommandText, Connection);
                Command.CommandTimeout = 600;
                Command.Parameters.AddWithValue("UserId", UserId);
                Command.Parameters.AddWithValue("IsDeleted", 0);

                SqlDataReader Reader = Command.ExecuteReader();
                if (Reader != null && Reader.HasRows)
                {
                    if (Reader.Read())
                    {
                        return User.ParseFromReader(Reader);
                    }
                }
            }
            return null;
        }

        public static UserToken AddUserToken(UserToken UserToken)
        {
            // The passed object is changed in place, so the caller keeps the new Token and Expires
            // even when the insert fails and null is returned.
            UserToken.Token = Guid.NewGuid().ToString();
            // Expires is in epoch milliseconds: if GetEpochTime returns 1,000,000, it becomes
            // 87,400,000, one day later.
            UserToken.Expires = GenericHelper.GetEpochTime() + Provider.TOKEN_EXPIRE_INTERVAL;
            using (SqlConnection Connection = new SqlConnection(Provider.DbConnectionString))
            {
                Connection.Open();

                string CommandText = string.Format(
                    "INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES (@UserId, @Token, @Expires, @InsertedOn);",
                    Provider.DBSchema.TABLE_USER_TOKEN,
                    Provider.DBSchema.USER_TOKEN_USER_ID,
                    Provider.DBSchema.USER_TOKEN_TOKEN,
                    Provider.DBSchema.USER_TOKEN_EXPIRES,
                    Provider.DBSchema.USER_TOKEN_INSERTED_ON
                    );
                SqlCommand Command = new SqlCommand(CommandText, Connection);
                Command.CommandTimeout = 600;
                Command.Parameters.AddWithValue("UserId", UserToken.UserId);
                Command.Parameters.AddWithValue("Token", UserToken.Token);
                Command.Parameters.AddWithValue("Expires", UserToken.Expires);
                // InsertedOn comes from its own UtcNow reading, separate from the clock reading
                // behind Expires.
                Command.Parameters.AddWithValue("InsertedOn", DateTime.UtcNow);

                int Count = Command.ExecuteNonQuery();
                // Any affected-row count other than one counts as a failure.
                if (Count == 1)
                {
                    return UserToken;
                }
            }
            return null;
        }
    }
}
