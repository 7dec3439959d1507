/*
 * Runs Login and Operation against the fixture's users. Anna is user 1, active; ben is user 2,
 * deleted. The tests check both the returned objects and the token rows the calls leave in
 * MDE2UserToken.
 */
using System;
using System.Data.SqlClient;
using LoginMicroContext.Data;
using LoginMicroContext.Model;
using Xunit;

namespace LoginMicroContext.Tests
{
    [Collection("Database")]
    public class LoginTests
    {
        [Fact]
        public void UserLoginIssuesStoredTokenValid24Hours()
        {
            long Before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            AuthenticatedUser User = Login.UserLogin("anna", "Right-Password");
            long After = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            Assert.Equal(1, User.Id);
            Assert.Equal(1001, User.EmployeeId);
            Assert.Equal("anna", User.Username);
            Assert.True(Guid.TryParse(User.Token, out _));
            // 86400000 ms is 24 hours. The expiry must lie 24 hours after some moment between the
            // clock readings taken before and after the call.
            Assert.InRange(User.Expires, Before + 86400000, After + 86400000);
            Assert.Equal(1, Convert.ToInt32(DatabaseFixture.Run(
                "SELECT COUNT(*) FROM MDE2UserToken WHERE Token = @Token AND UserId = @UserId",
                new SqlParameter("Token", User.Token),
                new SqlParameter("UserId", User.Id))));
            // A second login for the same user must issue a fresh token rather than reuse the
            // stored one.
            Assert.NotEqual(User.Token, Login.UserLogin("anna", "Right-Password").Token);
        }

        [Fact]
        public void UserLoginRefusesWrongPasswordUnknownUserAndDeletedUser()
        {
            object TokensBefore = DatabaseFixture.Run("SELECT COUNT(*) FROM MDE2UserToken");

            Assert.Null(Login.UserLogin("anna", "Wrong-Password"));
            Assert.Null(Login.UserLogin("nobody", "Right-Password"));
            Assert.Null(Login.UserLogin("ben", "Right-Password"));
            // An unchanged token count shows that refused logins store no token. Tests in the
            // collection run one at a time, so no other login can add a row meanwhile.
            Assert.Equal(TokensBefore, DatabaseFixture.Run("SELECT COUNT(*) FROM MDE2UserToken"));
        }

        [Fact]
        public void GetUserForUserIdReturnsOnlyActiveUsers()
        {
            User User = Operation.GetUserForUserId(1);

            Assert.Equal(2, User.RoleId);
            Assert.Equal("key-anna", User.HashKey);
            Assert.Equal(DatabaseFixture.InsertedOn, User.InsertedOn);
            Assert.Null(User.UpdatedOn);
            // User 2 exists but is deleted, and user 99 does not exist. Both give null.
            Assert.Null(Operation.GetUserForUserId(2));
            Assert.Null(Operation.GetUserForUserId(99));
        }
    }
}
