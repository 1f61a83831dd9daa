/*
 * Collects running processes under any of the listed executable names whose main window title
 * contains "microsoft" in any case; a process with no main window has an empty title and is left
 * out.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ToolboxUtility {
  public class VSProcesses {

    public static List<Process> GetList() {
      List<Process> list = new List<Process>();
      string[] VSProcessNames = { "devenv", "WDExpress", "VCSExpress", "VBExpress", "VCExpress" };
      foreach( string processName in VSProcessNames ) {
        foreach( Process process in Process.GetProcessesByName( processName ) )
          if( process.MainWindowTitle.IndexOf( "microsoft", System.StringComparison.OrdinalIgnoreCase ) >= 0 )
            list.Add( process );
      }
      return list;
    }

  }
}
