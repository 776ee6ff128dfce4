/*
 * Drives the installer's custom action directly and checks which missing parameters it refuses
 * with an InstallException.
 */
using System.Collections;
using System.Configuration.Install;
using DorreNor;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Hands the parameters to the custom action and installs, as InstallUtil does.
        /// </summary>
        private static void Install(params string[] parameters)
        {
            var context = new InstallContext();
            foreach (string parameter in parameters)
                context.Parameters[parameter.Substring(0, parameter.IndexOf('='))] = parameter.Substring(parameter.IndexOf('=') + 1);
            new AppCustomAction { Context = context }.Install(new Hashtable());
        }

        [Fact]
        public void InstallRefusesAMissingSiteOrConnectionString()
        {
            Assert.Equal("IIS Site Name Not Specified!", Assert.Throws<InstallException>(() => Install("db=Data Source=db;Initial Catalog=Security")).Message);
            Assert.Equal("Connection String is empty", Assert.Throws<InstallException>(() => Install("targetsite=/LM/W3SVC/1")).Message);
            // A connection string without Initial Catalog is expected to be refused with the same
            // message as an empty one.
            Assert.Equal("Connection String is empty", Assert.Throws<InstallException>(() => Install("targetsite=/LM/W3SVC/1", "db=Data Source=db")).Message);
        }

        [Fact]
        public void InstallPassesItsChecksWithGoodParameters()
        {
            var error = Record.Exception(() => Install("targetsite=/LM/W3SVC/1", "targetvdir=Security", "targetdir=/tmp/", "db=Data Source=db;Initial Catalog=Security"));

            // IsNotType checks the exact type, so any other exception, or none at all, passes, and
            // only the parameter checks are asserted.
            Assert.IsNotType<InstallException>(error);
        }
    }
}
