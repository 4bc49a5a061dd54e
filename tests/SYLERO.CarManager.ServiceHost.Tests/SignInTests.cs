/*
 * Checks sign-in through the shared TestServer. A token has already been issued, and a wrong
 * password for tester is refused with code 100000003. A guarded device route answers 100000005 for
 * an empty or an unknown token but succeeds with the issued one.
 */
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class SignInTests
    {
        [Fact]
        public void ACreatedUserSignsInAndAWrongPasswordIsRefused()
        {
            Assert.False(string.IsNullOrEmpty(TestServer.Token));

            var refused = TestServer.Get("api/UserInfo/Login?userName=tester&passWord=wrong");
            Assert.False((bool)refused["IsSuccess"]);
            Assert.Equal(100000003, (int)refused["Code"]);
        }

        [Fact]
        public void AGuardedActionWantsAnIssuedToken()
        {
            Assert.Equal(100000005, (int)TestServer.Get("api/Device/GetAllDeviceTypes?token=")["Code"]);
            Assert.Equal(100000005, (int)TestServer.Get("api/Device/GetAllDeviceTypes?token=unknown")["Code"]);

            var answer = TestServer.Get("api/Device/GetAllDeviceTypes?token=" + TestServer.Token);
            Assert.True((bool)answer["IsSuccess"]);
        }
    }
}
