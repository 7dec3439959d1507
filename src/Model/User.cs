/*
 * Mirrors one row of the user table and builds itself from the current row of a SqlDataReader,
 * looking up each column by the names in Provider.DBSchema.
 */
using System;
using System.Text;
using LoginMicroContext.Helper;
using System.Data.SqlClient;

namespace LoginMicroContext.Model
{
    public class User
    {
        public Int64 Id { get; set; }
        public Int64 EmployeeId { get; set; }
        public Int64 RoleId { get; set; }
        public string Username { get; set; }
        public string HashKey { get; set; }
        /// <summary>
        /// Holds the Base64 HMAC of the password, not the password itself, and AuthenticateUser
        /// compares against it.
        /// </summary>
        public string Password { get; set; }
        public DateTime InsertedOn { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// The reader must already sit on a row after Read; every column except UpdatedOn and
        /// DeletedOn must be non-null, or the typed getters throw.
        /// </summary>
        public static User ParseFromReader(SqlDataReader Reader)
        {
            User User = new User();
            User.Id = Reader.GetInt64(Reader.GetOrdinal(Provider.DBSchema.USER_ID));
            User.EmployeeId = Reader.GetInt64(Reader.GetOrdinal(Provider.DBSchema.USER_EMPLOYEE_ID));
            // RoleId is read as a 32-bit int and widened, so the column must be int and not
            // bigint, or GetInt32 throws.
            User.RoleId = Reader.GetInt32(Reader.GetOrdinal(Provider.DBSchema.USER_ROLE_ID));
            User.Username = Reader.GetString(Reader.GetOrdinal(Provider.DBSchema.USER_USERNAME));
            User.HashKey = Reader.GetString(Reader.GetOrdinal(Provider.DBSchema.USER_HASH_KEY));
            User.Password = Reader.GetString(Reader.GetOrdinal(Provider.DBSchema.USER_PASSWORD));
            User.InsertedOn = Reader.GetDateTime(Reader.GetOrdinal(Provider.DBSchema.USER_INSERTED_ON));
            User.UpdatedOn = Reader.IsDBNull(Reader.GetOrdinal(Provider.DBSchema.USER_UPDATED_ON)) ? null : Reader.GetDateTime(Reader.GetOrdinal(Provider.DBSchema.USER_UPDATED_ON));
            User.DeletedOn = Reader.IsDBNull(Reader.GetOrdinal(Provider.DBSchema.USER_DELETED_ON)) ? null : Reader.GetDateTime(Reader.GetOrdinal(Provider.DBSchema.USER_DELETED_ON));
            User.IsDeleted = Reader.GetBoolean(Reader.GetOrdinal(Provider.DBSchema.USER_IS_DELETED));
            return User;
        }
    }
}
