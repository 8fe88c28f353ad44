/*
 * Runs RunGNAgent as a process in a temp folder and uses the file GNAngent.ran as proof that the
 * agent ran. With the shortcut present, the program must still be waiting after 2.5 s, then end
 * within 10 s once the agent appears. Without a shortcut, it must end within 5 s and start
 * nothing.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Beacon.Tests
{
    // On Linux the Start-menu folder is empty: the shortcut is the file "\Google Navigator.lnk" in the working directory,
    // and the agent is awaited at GetDirectoryName(path) + "\GNAngent.exe", here the file ".\GNAngent.exe".
    public class RunGNAgentTests
    {
        static void LayAgent(string folder)
        {
            // On Linux the backslash is part of the file name, giving exactly the name the program
            // waits for.
            File.Copy(Path.Combine(Programs.Root, "stubs", "GNAngent.sh"), Path.Combine(folder, ".\\GNAngent.exe"));
        }

        [Fact]
        public void WaitsForTheAgentThenStartsItAndEnds()
        {
            string folder = Programs.NewFolder();
            File.WriteAllText(Path.Combine(folder, "\\Google Navigator.lnk"), "LNK:./GoogleNavigator.exe\n");
            using (Process runGNAgent = Programs.Start(Programs.RunGNAgent, folder))
            {
                Assert.False(runGNAgent.WaitForExit(2500));
                LayAgent(folder);
                Assert.True(runGNAgent.WaitForExit(10000));
            }
            string trace = Path.Combine(folder, "GNAngent.ran");
            // Polls for up to 50 × 100 ms = 5 s, because the agent may write its trace after
            // RunGNAgent has ended.
            for (int i = 0; i < 50 && !File.Exists(trace); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(trace));
        }

        [Fact]
        public void EndsAtOnceWithoutShortcut()
        {
            string folder = Programs.NewFolder();
            LayAgent(folder);
            using (Process runGNAgent = Programs.Start(Programs.RunGNAgent, folder))
            {
                Assert.True(runGNAgent.WaitForExit(5000));
            }
            // Gives a wrongly started agent a second to leave its trace before checking that none
            // exists.
            Thread.Sleep(1000);
            Assert.False(File.Exists(Path.Combine(folder, "GNAngent.ran")));
        }
    }
}
