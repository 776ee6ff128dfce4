/*
 * Checks the log-on that binds to the directory with a distinguished name, expecting the tester
 * entry under dc=security,dc=local to accept only its own password.
 */
using MemLib.Classes;
using Xunit;

namespace Tests
{
    public class DirectoryTests : SiteTests
    {
        public DirectoryTests(SiteFixture fixture) : base(fixture) { }

        [Fact]
        public void DirectoryLogOnBindsWithTheAccount()
        {
            Run(() =>
            {
                Assert.True(Security.ValidateUser("cn=tester,dc=security,dc=local", "Secret1", true));
                Assert.False(Security.ValidateUser("cn=tester,dc=security,dc=local", "wrong", true));
                Assert.False(Security.ValidateUser("cn=nobody,dc=security,dc=local", "Secret1", true));
            });
        }
    }
}
