/*
 * Runs external programs synchronously without a window and turns a non-zero exit code into an
 * exception; Power uses it to run powercfg.
 */
using System;
using System.Diagnostics;

namespace Intel.DigitalFenceService
{
    public interface IShell
    {
        void Execute(string command, string arguments);
        void Execute(string command, string arguments, string workingDirectory);
    }

    /// <summary>
    /// Runs a program and waits for it; throws when it cannot start or ends with a non-zero code.
    /// </summary>
    public class Shell : IShell
    {
        public void Execute(string command, string arguments)
        {
            // An empty working directory leaves the child process in the calling process's current
            // directory.
            Execute(command, arguments, string.Empty);
        }

        public void Execute(string command, string arguments, string workingDirectory)
        {
            var startInfo = new ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = workingDirectory
            };
            using (Process process = Process.Start(startInfo))
            {
                // Waits with no timeout until the program ends. An exit code of, for example, 1
                // then throws with the command name and the code in the message.
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception(command + " ended with code " + process.ExitCode);
                }
            }
        }
    }
}
