using System;
using System.Collections.Generic;
using System.Xml;

namespace ProfileEditorDLL
{
  /// <summary>
  /// The profile editor's public API: its main window, the installed solution plug-ins and the
  /// editing of one profile for a calling program.
  /// </summary>
  public interface IProfileEditor
  {
    /// <summary>
    /// Runs the profile editor's main window until it closes.
    /// </summary>
    void ApplicationRun();

    /// <summary>
    /// Loads and lists the solution plug-ins, the invalid ones with their errors.
    /// </summary>
    ICollection<SolutionPlugin> EnumerateSolutions();

    /// <summary>
    /// Creates a profile of the solution in a modal window; null when it is cancelled.
    /// </summary>
    XmlDocument EditProfile(Guid solutionGuid, IntPtr ownerHandle);

    /// <summary>
    /// Edits the profile in a modal window; null when it is cancelled.
    /// </summary>
    XmlDocument EditProfile(XmlDocument profile, IntPtr ownerHandle);
  }
}
