/*
 * Declares the shared contract between a profile editor and its plugins: exceptions for general
 * plugin errors and for invalid or unsupported profiles, a framework descriptor identified by
 * GUID, a WPF user control base with a rebinding refresh, and the editor interface. Through that
 * interface profiles pass in and out as XmlDocument, and the plugin supplies its editor and
 * summary views as PluginView instances.
 */
using System;
using System.Xml;
using System.Windows.Controls;
using System.Drawing;

namespace ProfileEditorCommons
{
	public class PluginGeneralException : Exception
	{
		public PluginGeneralException(string msg) : base(msg) {} 
        public PluginGeneralException(string msg, Exception e) : base(msg, e) {}
	}

    public class InvalidProfileException : Exception
    {
        public InvalidProfileException(string msg) : base(msg) { }
		public InvalidProfileException() : base("Invalid Profile") {}
    }

    public class UnsupportedProfileException : Exception
    {
        public UnsupportedProfileException(string msg) : base(msg) { } 
		public UnsupportedProfileException() : base("Unsupported Profile Version") {}
    }
    public class SolutionFramework : IEquatable<SolutionFramework>
    {
        public string Title { get; set; }
        public Guid PluginGuid { get; set; } 

        public bool Equals(SolutionFramework other)
        {
            // Equality rests on PluginGuid alone, so two instances with different titles but the
            // same GUID compare equal, and a null argument yields false.
            return other == null ? false :PluginGuid.Equals(other.PluginGuid);

        }

        public override string ToString()
        {
            // Display text is Title, which is null if it was never set.
            return Title;
        }
    }
    public class PluginView : UserControl
    {
        public void Refresh()
        {
            Object dataContext = DataContext;
            // Clearing DataContext before putting the same object back makes WPF bindings
            // re-evaluate, since assigning the unchanged reference alone raises no change.
            DataContext= null;
            DataContext = dataContext;
        }
    }

    public interface IPluginEditor_1_0
    {
        void    Init();
        void    Deinit();
        void    SetProfile(XmlDocument profile);
        XmlDocument     GetProfile();
        void    ClearProfile();
        void    ValidateProfile();
        bool    IsProfileChanged { get; }
        PluginView  GetProfileEditor();
        PluginView  GetSummaryViewer();
        Uri     GetHelp();
        string  GetInfo();
        Icon    GetIcon();
        Version GetVersion();
        SolutionFramework Solution { get; }

    }


}
