using System;

namespace ProfileEditor
{
    /// <summary>
    /// Starts the profile editor's main window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new ProfileEditorDLL.ProfileEditor().ApplicationRun();
        }
    }
}
