// Test helper standing in for WPF's Window in the test run: a plain class with Close only.
namespace System.Windows
{
    public class Window
    {
        public void Close()
        {
        }
    }
}
