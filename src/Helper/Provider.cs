/*
 * Holds the connection string, the token lifetime, and the table and column names that Operation
 * and User.ParseFromReader splice into SQL and look up in readers.
 */
namespace LoginMicroContext.Helper
{
    public class Provider
    {
        /// <summary>
        /// This is a static field and not a const, so it can be reassigned at runtime; each
        /// Operation method reads it on every call.
        /// </summary>
        public static string DbConnectionString = @"Data Source=db.example;Initial Catalog=FahrerMDE2Test;Integrated Security=False;User ID=<db-user>;Password=<db-password>";
        /// <summary>
        /// The value is in milliseconds, the same unit as GetEpochTime.
        /// </summary>
        public const long TOKEN_EXPIRE_INTERVAL = 86400000L; // 24*60*60*1000

        /// <summary>
        /// These values go verbatim into SQL text and serve as reader column names, so each must
        /// match the database exactly.
        /// </summary>
        public class DBSchema
        {
            public const string TABLE_USER = @"MDE2User";
            public const string USER_ID = @"UserId";
            public const string USER_EMPLOYEE_ID = @"EmployeeId";
            public const string USER_ROLE_ID = @"RoleId";
            public const string USER_USERNAME = @"Username";
            public const string USER_HASH_KEY = @"HashKey";
            public const string USER_PASSWORD = @"Password";
            public const string USER_INSERTED_ON = @"InsertedOn";
            public const string USER_UPDATED_ON = @"UpdatedOn";
            public const string USER_DELETED_ON = @"DeletedOn";
            public const string USER_IS_DELETED = @"IsDeleted";

            public const string TABLE_USER_TOKEN = @"MDE2UserToken";
            public const string USER_TOKEN_ID = @"UserTokenId";
            public const string USER_TOKEN_USER_ID = @"UserId";
            public const string USER_TOKEN_TOKEN = @"Token";
            public const string USER_TOKEN_EXPIRES = @"Expires";
            public const string USER_TOKEN_INSERTED_ON = @"InsertedOn";
            public const string USER_TOKEN_UPDATED_ON = @"UpdatedOn";
            public const string USER_TOKEN_DELETED_ON = @"DeletedOn";
            public const string USER_TOKEN_IS_DELETED = @"IsDeleted";
        }
    }
}
