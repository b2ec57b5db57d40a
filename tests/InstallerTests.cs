/*
 * Calls Commit on the setup Installer inside a fresh temporary folder and expects two effects: the
 * config.ini in the roaming ScoreSender folder is deleted, and the ScoreSender.exe script beside
 * AssemblyPath is run. The script touches "started" in its working directory, and the test looks
 * for that file in the app folder, so the test passes only when Commit starts the program with
 * that folder as its working directory.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ScoreSender.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Linux and Mono only: the program is a shell script, the roaming folder comes from
        /// XDG_CONFIG_HOME and the code's backslash paths need MONO_IOMAP=all.
        /// </summary>
        [Fact]
        public void CommitRemovesTheOldConfigAndStartsTheInstalledProgram()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), installed = Path.Combine(root, "app");
            // Set before GetFolderPath is called, so ApplicationData resolves under root and the
            // test never touches the user's real configuration.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            string config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScoreSender", "config.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config, "[SERVER]");
            Directory.CreateDirectory(installed);
            File.WriteAllText(Path.Combine(installed, "ScoreSender.exe"), "#!/bin/sh\ntouch started\n");
            // Without the execute bit the shell script could not be started.
            Process.Start("chmod", "+x " + Path.Combine(installed, "ScoreSender.exe")).WaitForExit();

            Installer installer = new Installer { Context = new InstallContext() };
            installer.Context.Parameters["AssemblyPath"] = Path.Combine(installed, "ScoreSender.Setup.dll");
            installer.Commit(new Hashtable());

            Assert.False(File.Exists(config));
            // Polls up to 50 times 100 ms, that is five seconds, because the program starts
            // asynchronously after Commit returns.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(installed, "started")); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(installed, "started")));
        }
    }
}
