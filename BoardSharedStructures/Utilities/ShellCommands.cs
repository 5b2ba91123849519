using System.Diagnostics;

namespace BoardUtilities
{
    public static class ShellCommands
    {
        /// <summary>Opens the command (a program, or a file with the program the shell associates with it) and waits until it ends.</summary>
        public static void ExecuteCommandSync(string command, string workingDirectory)
        {
            using (var process = Process.Start(new ProcessStartInfo { FileName = command.Trim('"'), WorkingDirectory = workingDirectory, UseShellExecute = true }))
            {
                if (process != null)
                    process.WaitForExit();
            }
        }
    }
}
