/*
 * Command-line tool that adds toolbox components from given DLLs to Visual Studio, or removes
 * them. Main runs its steps in a fixed order. Argument parsing fills static fields: action, silent
 * flag, tab name and DLL paths. An install may first ask the user to close a running Visual
 * Studio. Each DLL is then loaded once into an AssemblyInfo record, and both registration paths
 * read those records. Versions 8 to 14 get ToolboxControlsInstaller registry keys, while 2017 and
 * later get a product.pkgdef file for each installed instance. The exit code adds the flag bits of
 * the paths that failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ToolboxUtility {
  internal class Program {

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static int Main( string[] args ) {
      Application.EnableVisualStyles();
      // Any nonzero code stops the run before the registry or the disk is touched.
      int retCode = ParseArgs( args );
      if( retCode != RET_OK )
        return retCode;
      retCode = CheckVSRunning();
      if( retCode != RET_OK )
        return retCode;
      PrepareAssemblyInfos();

      int retCode1 = ProcessVS2005to2015();
      int retCode2 = ProcessVS2017AndLater();
      // The two flags are separate bits, so the sum keeps both: 4 + 8 = 12 when both paths fail,
      // and 0 when both succeed.
      return retCode1 + retCode2;
    }


    //--------------------------------------------------------
    // Parse command-line arguments.
    //--------------------------------------------------------
    internal enum Action {
      None,
      Install,
      Uninstall
    }
    /// <summary>
    /// Codes 1 and 2 end the run early, so they never mix with the flag bits 4 and 8 that Main
    /// adds.
    /// </summary>
    private const int RET_OK = 0;
    private const int RET_ERR_ARG = 1;
    private const int RET_CLOSE_VS_ABORT = 2;
    private const int RET_VS2015_PROB_FLAG = 4;  // = 0b00000100
    private const int RET_VS2017_PROB_FLAG = 8;  // = 0b00001000
    private static Action fAction = Action.None;
    private static bool fSilentMode = false;
    /// <summary>
    /// Stays null until a tab: argument is seen, which is how a second one is rejected.
    /// </summary>
    private static string fTabName = null;
    private static List<string> fDLLPaths = new List<string>();

    private static int CheckVSRunning() {
      // The dialog is skipped under a debugger and for uninstall, and it only shows when at least
      // one matching process is found.
      if( !Debugger.IsAttached && fAction == Action.Install && VSProcesses.GetList().Count > 0 ) {
        FormCloseVS form = new FormCloseVS();
        // Continue and Close both return OK, so only Cancel stops the run.
        if( form.ShowDialog() == DialogResult.Abort )
          return RET_CLOSE_VS_ABORT;
      }
      return RET_OK;
    }

    private static int ParseArgs( string[] args ) {
      try {
        for( int i = 0; i < args.Length; i++ ) {
          string arg = args[i].Trim();
          string argLower = arg.ToLower();
          string dllPrefix = "dll:";
          string tabPrefix = "tab:";
          if( argLower == "i" ) {
            // Only one action is allowed, so i followed by u, or i given twice, is an error.
            if( fAction != Action.None ) {
              DisplayInvalidArgument( arg );
              return RET_ERR_ARG;
            }
            fAction = Action.Install;
          } else if( argLower == "u" ) {
            if( fAction != Action.None ) {
              DisplayInvalidArgument( arg );
              return RET_ERR_ARG;
            }
            fAction = Action.Uninstall;
          } else if( argLower == "s" ) {
            // Silent mode takes effect only from this argument on, so errors for earlier arguments
            // have already been shown.
            fSilentMode = true;
          } else if( argLower.Length >= dllPrefix.Length && argLower.Substring( 0, dllPrefix.Length ) == dllPrefix ) {
            // The prefix test uses the lowered text but the value is cut from the trimmed
            // original, so "TAB:My Tab" gives the tab name "My Tab".
            string dllPath = arg.Substring( dllPrefix.Length, arg.Length - dllPrefix.Length );
            // A missing DLL is reported but does not end parsing; its path is simply not added.
            if( !File.Exists( dllPath ) ) {
              DisplayInvalidArgument( arg );
            } else {
              fDLLPaths.Add( dllPath );
            }
          } else if( argLower.Length >= tabPrefix.Length && argLower.Substring( 0, tabPrefix.Length ) == tabPrefix ) {
            if( fTabName != null ) {
              DisplayInvalidArgument( arg );
              return RET_ERR_ARG;
            }
            fTabName = arg.Substring( tabPrefix.Length, arg.Length - tabPrefix.Length );
          } else {
            DisplayInvalidArgument( arg );
            return RET_ERR_ARG;
          }
        }
        if( fAction == Action.None ) {
          DisplayError( "Action not specified." );
          return RET_ERR_ARG;
        }
        // Uninstall may run without DLLs, which leaves no records for the registry removal to
        // match, while the folder named by the tab is still deleted.
        if( fDLLPaths.Count == 0 && fAction == Action.Install ) {
          DisplayError( "DLL not specified." );
          return RET_ERR_ARG;
        }
        // The tab name is required for both actions; it also names the pkgdef extension folder, so
        // an empty one would stand for the whole Extensions folder.
        if( string.IsNullOrEmpty( fTabName ) ) {
          DisplayError( "Tab name not specified." );
          return RET_ERR_ARG;
        }
      } catch {
        return RET_ERR_ARG;
      }
      return RET_OK;
    }

    private static void DisplayInvalidArgument( string arg ) {
      DisplayError( "Invalid argument:\n\n" + arg );
    }

    /// <summary>
    /// Every error message goes through this check, so with s the exit code is the only report.
    /// </summary>
    private static void DisplayError( string text ) {
      if( !fSilentMode )
        MessageBox.Show( null, text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
    }


    //--------------------------------------------------------
    // DLL-specific metadata.
    //--------------------------------------------------------
    class AssemblyInfo {
      /// <summary>
      /// Strong name of the assembly, used both as the registry subkey name and as the pkgdef
      /// section name.
      /// </summary>
      public string FullName;
      /// <summary>
      /// A plain file path taken from Assembly.Location.
      /// </summary>
      public string CodeBase;
      /// <summary>
      /// Stays null when the attribute is missing; both the registry value and the pkgdef line then
      /// end up empty.
      /// </summary>
      public string TargetFramework;
      /// <summary>
      /// Namespace-qualified names of the types to place on the tab.
      /// </summary>
      public List<string> ComponentNames;
    }
    /// <summary>
    /// Filled once by PrepareAssemblyInfos, then read by both the install path and the removal
    /// path.
    /// </summary>
    private static List<AssemblyInfo> fAssemblyInfos = new List<AssemblyInfo>();

    private static void PrepareAssemblyInfos() {
      foreach( string dllPath in fDLLPaths ) {
        try {
          // Loads the DLL into this process. If loading or GetTypes throws, the empty catch drops
          // that DLL, and it gets no records.
          Assembly asm = Assembly.LoadFrom( dllPath );
          AssemblyInfo asmInfo = new AssemblyInfo();
          asmInfo.FullName = asm.FullName;
          asmInfo.CodeBase = asm.Location;
          object[] arr = asm.GetCustomAttributes( typeof( TargetFrameworkAttribute ), true );
          if( arr.Length > 0 ) {
            TargetFrameworkAttribute frameworkAttribute = arr[0] as TargetFrameworkAttribute;
            if( frameworkAttribute != null )
              asmInfo.TargetFramework = frameworkAttribute.FrameworkName;
          }
          asmInfo.ComponentNames = new List<string>();
          foreach( Type type in asm.GetTypes() ) {
            // Takes the types that implement IComponent, themselves or through a base class.
            if( type.IsClass && type.IsPublic && !type.IsAbstract && !type.IsSealed && typeof( IComponent ).IsAssignableFrom( type ) ) {
              // Types without ToolboxItem are kept, while ToolboxItem(false) gives a null
              // ToolboxItemType and leaves the type out.
              bool isTCItem = true;
              arr = type.GetCustomAttributes( typeof( ToolboxItemAttribute ), true );
              if( arr.Length > 0 )
                isTCItem = ( arr[0] as ToolboxItemAttribute ).ToolboxItemType != null;
              if( isTCItem )
                asmInfo.ComponentNames.Add( type.Namespace + "." + type.Name );
            }
          }
          fAssemblyInfos.Add( asmInfo );
        } catch {
        }
      }
    }


    //--------------------------------------------------------
    // Visual Studio 2005-2015 registration (registry).
    //--------------------------------------------------------
    private static string[] GetVSEditions( int version ) {
      // Maps a major version to the product folders tried under Software\Microsoft; unknown
      // versions try only VisualStudio.
      switch( version ) {
        case 8:
        case 9:
        case 10:
          return new string[] { "VisualStudio", "VCSExpress", "VBExpress", "VCExpress" };
        case 11:
        case 12:
        case 14:
          return new string[] { "VisualStudio", "WDExpress" };
        default:
          return new string[] { "VisualStudio" };
      }
    }

    private static int ProcessVS2005to2015() {
      try {
        int[] vsVersions = { 8, 9, 10, 11, 12, 14 };
        // One exception ends the whole loop, so later versions and editions are skipped and flag 4
        // is returned.
        for( int i = 0; i < vsVersions.Length; i++ ) {
          int version = vsVersions[i];
          foreach( string edition in GetVSEditions( version ) )
            TCIRegistryMethod( version, edition );
        }
      } catch {
        return RET_VS2015_PROB_FLAG;
      }
      return RET_OK;
    }

    private static void TCIRegistryMethod( int vsVersion, string vsEdition ) {
      // Opening HKLM for writing needs administrator rights. A refused open throws, and through
      // the caller this sets flag 4.
      RegistryKey regKey = Registry.LocalMachine.OpenSubKey( string.Format( @"Software\Microsoft\{0}\{1}.0", vsEdition, vsVersion ), true );
      // Editions that lack the key or its InstallDir value are left untouched.
      if( regKey == null || regKey.GetValue( "InstallDir" ) == null )
        return;
      RegistryKey regKeyTCI = regKey.OpenSubKey( "ToolboxControlsInstaller", true );
      if( regKeyTCI == null )
        regKeyTCI = regKey.CreateSubKey( "ToolboxControlsInstaller" );
      switch( fAction ) {
        case Action.Install:
          CreateTCIRecords( regKeyTCI );
          break;
        case Action.Uninstall:
          RemoveTCIRecords( regKeyTCI );
          break;
        default:
          break;
      }
      // Written after both install and uninstall as a FILETIME, a count of 100-nanosecond ticks,
      // to mark the configuration as changed.
      regKey.SetValue( "ConfigurationChanged", DateTime.Now.ToFileTime(), RegistryValueKind.QWord );
      regKeyTCI.Close();
      regKey.Close();
    }

    private static void CreateTCIRecords( RegistryKey regKeyTCI ) {
      foreach( AssemblyInfo asmInfo in fAssemblyInfos ) {
        // CreateSubKey also opens an existing key, so a reinstall overwrites the values, while
        // names no longer found in the DLL stay under ItemCategories.
        RegistryKey myRegKey = regKeyTCI.CreateSubKey( asmInfo.FullName );
        // The empty value name sets the key's default value.
        myRegKey.SetValue( "", fTabName );
        myRegKey.SetValue( "CodeBase", asmInfo.CodeBase );
        myRegKey.SetValue( "TargetFramework", asmInfo.TargetFramework ?? "" );
        RegistryKey myRegKeyITC = myRegKey.CreateSubKey( "ItemCategories" );
        foreach( string componentName in asmInfo.ComponentNames ) {
          myRegKeyITC.SetValue( componentName, fTabName );
        }
        myRegKeyITC.Close();
        myRegKey.Close();
      }
    }

    private static void RemoveTCIRecords( RegistryKey myRegKeyTCI ) {
      foreach( AssemblyInfo asmInfo in fAssemblyInfos ) {
        // OpenSubKey serves only as an existence test, because DeleteSubKeyTree throws on a
        // missing key.
        if( myRegKeyTCI.OpenSubKey( asmInfo.FullName ) != null )
          myRegKeyTCI.DeleteSubKeyTree( asmInfo.FullName );
      }
    }


    //--------------------------------------------------------
    // Visual Studio 2017 and later registration (pkgdef file).
    //--------------------------------------------------------
    private static int ProcessVS2017AndLater() {
      // Check if the system supports the TCIPkgdefMethod (Visual Studio 2017 and later).
      // REF: https://blogs.msdn.microsoft.com/visualstudio/2016/05/18/enabling-distributed-installations-of-visual-studio-extensions/
      RegistryKey clsidKey = Registry.ClassesRoot.OpenSubKey( @"CLSID\{177F0C4A-1CD3-4DE7-A32C-71DBBB9FA36D}" );
      // Without that class registration the 2017-and-later path is skipped and reports success.
      if( clsidKey == null )
        return RET_OK;
      try {
        SetupConfiguration cfgClass = new SetupConfiguration();
        IEnumSetupInstances e = cfgClass.EnumAllInstances();
        int fetched;
        // Instances are fetched one at a time into a one-element array until Next returns none.
        ISetupInstance[] rgelt = new ISetupInstance[1];
        while( true ) {
          e.Next( 1, rgelt, out fetched );
          if( fetched <= 0 )
            break;
          string vsExtensionsPath = Path.Combine( rgelt[0].GetInstallationPath(), "Common7\\IDE\\Extensions" );
          // A failure in any instance ends the loop and returns flag 8, even if earlier instances
          // were already updated.
          TCIPkgdefMethod( vsExtensionsPath );
        }
      } catch {
        return RET_VS2017_PROB_FLAG;
      }
      return RET_OK;
    }

    private static void TCIPkgdefMethod( string vsExtensionsPath ) {
      if( !Directory.Exists( vsExtensionsPath ) )
        return;
      // The tab name doubles as the folder name, so install and uninstall with the same tab name
      // reach the same file, such as Extensions\My Tab\product.pkgdef.
      string myExtensionPath = Path.Combine( vsExtensionsPath, fTabName );
      string pkgdefPath = Path.Combine( myExtensionPath, "product.pkgdef" );
      switch( fAction ) {
        case Action.Install:
          if( !Directory.Exists( myExtensionPath ) )
            Directory.CreateDirectory( myExtensionPath );
          // File.CreateText replaces any earlier pkgdef, so the file lists only the DLLs loaded in
          // this run.
          using( StreamWriter writer = File.CreateText( pkgdefPath ) ) {
            CreatePkgdefFile( writer );
            writer.Close();
          }
          break;
        case Action.Uninstall:
          // Deletion errors are swallowed, so the marker file below is still written.
          try {
            if( Directory.Exists( myExtensionPath ) ) {
              Directory.Delete( myExtensionPath, true );
            }
          } catch {
          }
          break;
      }
      // An empty marker file, written after each install or uninstall, that signals a change in
      // the extension set.
      File.WriteAllBytes( Path.Combine( vsExtensionsPath, "extensions.configurationchanged" ), new byte[0] );
    }

    private static void CreatePkgdefFile( StreamWriter writer ) {
      // Sections use the $RootKey$ token in place of a fixed registry root, and the layout mirrors
      // the keys written by CreateTCIRecords.
      writer.WriteLine( @"[$RootKey$\ToolboxControlsInstaller]" );
      foreach( AssemblyInfo asmInfo in fAssemblyInfos ) {
        writer.WriteLine( );
        writer.WriteLine( @"[$RootKey$\ToolboxControlsInstaller\" + asmInfo.FullName + "]" );
        // @ is the default value, matching the empty value name used in the registry path.
        writer.WriteLine( "@=\"" + fTabName + "\"" );
        writer.WriteLine( "\"CodeBase\"=\"" + asmInfo.CodeBase + "\"" );
        // A null TargetFramework becomes an empty string through concatenation.
        writer.WriteLine( "\"TargetFramework\"=\"" + asmInfo.TargetFramework + "\"" );
        writer.WriteLine( );
        writer.WriteLine( @"[$RootKey$\ToolboxControlsInstaller\" + asmInfo.FullName + @"\ItemCategories]" );
        foreach( string componentName in asmInfo.ComponentNames ) {
          writer.WriteLine( "\"" + componentName + "\"=\"" + fTabName + "\"" );
        }
      }
    }

  }
}
