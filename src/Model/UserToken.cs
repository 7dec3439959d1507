/*
 * Mirrors one row of the user-token table; AddUserToken writes only UserId, Token, Expires and
 * InsertedOn, and it takes InsertedOn from the clock rather than from this object.
 */
using System;
using LoginMicroContext.Helper;
using System.Data.SqlClient;

namespace LoginMicroContext.Model
{
    public class UserToken
    {
        public long Id { get; set; }
        public Int64 UserId { get; set; }
        public string Token { get; set; }
        public long Expires { get; set; }
        public DateTime InsertedOn { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool IsDeleted { get; set; }
    }
}
