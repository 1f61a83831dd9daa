/*
 * Runs the built ToolboxUtility.exe as a child process and checks its exit code and what it leaves
 * in the registry and in temp folders. Each test seeds edition keys under HKLM, the CLSID key
 * under HKCR or instance folders, calls Run with arguments and an instance list, then reads keys
 * and .pkgdef files back. The constructor and Dispose clear the same keys, so every test starts
 * from an empty state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Win32;
using Xunit;

// The tests share one registry folder (MONO_REGISTRY_PATH) and start the program one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace ToolboxUtility.Tests {
  public class ProgramTests : IDisposable {
    /// <summary>
    /// Prefix under HKLM for the VisualStudio and WDExpress edition trees that the tests create and
    /// Dispose deletes whole.
    /// </summary>
    private const string VSKey = @"Software\Microsoft\";
    /// <summary>
    /// Creating this HKCR key makes the program also write to the listed setup instances; the
    /// install test leaves it out and expects instance folders untouched.
    /// </summary>
    private const string ClsidKey = @"CLSID\{177F0C4A-1CD3-4DE7-A32C-71DBBB9FA36D}";
    /// <summary>
    /// The test assembly is the DLL passed with dll:, so its full name becomes the
    /// ToolboxControlsInstaller subkey name.
    /// </summary>
    private static readonly string Dll = typeof( SampleButton ).Assembly.Location;
    private static readonly string FullName = typeof( SampleButton ).Assembly.FullName;
    /// <summary>
    /// The exact set of type names expected under ItemCategories; the other sample types must not
    /// appear.
    /// </summary>
    private static readonly string[] Components = { typeof( SampleButton ).FullName, typeof( SampleUserControl ).FullName, typeof( SampleComponent ).FullName, typeof( Clock ).FullName };
    private readonly string fTempDir = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );

    /// <summary>
    /// Clears leftovers of an aborted earlier run before the test starts.
    /// </summary>
    public ProgramTests() {
      Dispose();
      Directory.CreateDirectory( fTempDir );
    }

    public void Dispose() {
      // Passing false makes a missing tree a no-op instead of an exception.
      Registry.LocalMachine.DeleteSubKeyTree( VSKey + "VisualStudio", false );
      Registry.LocalMachine.DeleteSubKeyTree( VSKey + "WDExpress", false );
      Registry.ClassesRoot.DeleteSubKeyTree( ClsidKey, false );
      if( Directory.Exists( fTempDir ) )
        Directory.Delete( fTempDir, true );
    }

    /// <summary>
    /// Returns the child's exit code; instances becomes VS_SETUP_INSTANCES, whose paths are split
    /// on Path.PathSeparator, one setup instance per path.
    /// </summary>
    private static int Run( string instances, params string[] args ) {
      // Each argument is wrapped in quotes so that "tab:My Tab" reaches the program as one
      // argument.
      ProcessStartInfo info = new ProcessStartInfo( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "ToolboxUtility.exe" ), string.Join( " ", args.Select( arg => "\"" + arg + "\"" ) ) );
      // Environment variables of ProcessStartInfo apply only without the shell.
      info.UseShellExecute = false;
      // Null becomes an empty value, so no instance is listed and none is inherited from the test
      // process.
      info.EnvironmentVariables["VS_SETUP_INSTANCES"] = instances ?? "";
      using( Process process = Process.Start( info ) ) {
        process.WaitForExit();
        return process.ExitCode;
      }
    }

    /// <summary>
    /// An edition counts as installed only when its key has an InstallDir value; without it the key
    /// exists but the program must skip it.
    /// </summary>
    private static void AddEdition( string edition, bool installed ) {
      using( RegistryKey key = Registry.LocalMachine.CreateSubKey( VSKey + edition ) ) {
        if( installed )
          key.SetValue( "InstallDir", "/opt/vs" );
      }
    }

    /// <summary>
    /// Returns the instance root; the Extensions folder and its parents exist only when
    /// withExtensions is true.
    /// </summary>
    private string AddInstance( string name, bool withExtensions ) {
      string path = Path.Combine( fTempDir, name );
      Directory.CreateDirectory( withExtensions ? Extensions( path ) : path );
      return path;
    }

    private static string Extensions( string instance ) {
      return Path.Combine( instance, "Common7/IDE/Extensions" );
    }

    [Fact]
    public void InstallWritesRegistryKeysOfEachInstalledEditionOnly() {
      AddEdition( @"VisualStudio\14.0", true );
      AddEdition( @"WDExpress\12.0", true );
      // A key without InstallDir, expected to stay empty after install.
      AddEdition( @"VisualStudio\11.0", false );
      // Without the setup configuration CLSID key no instance is touched.
      string instance = AddInstance( "vs", true );
      // A DLL without a TargetFrameworkAttribute, as older compilers build them.
      AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly( new AssemblyName( "NoFramework" ), AssemblyBuilderAccess.Save, fTempDir );
      // A public Component subclass qualifies as a toolbox item; CreateType must run before Save
      // writes the module.
      builder.DefineDynamicModule( "NoFramework", "NoFramework.dll" ).DefineType( "NoFramework.Part", TypeAttributes.Public, typeof( Component ) ).CreateType();
      builder.Save( "NoFramework.dll" );
      Assert.Equal( 0, Run( instance, "s", "i", "dll:" + Dll, "dll:" + Path.Combine( fTempDir, "NoFramework.dll" ), "tab:My Tab" ) );
      foreach( string edition in new string[] { @"VisualStudio\14.0", @"WDExpress\12.0" } ) {
        using( RegistryKey key = Registry.LocalMachine.OpenSubKey( VSKey + edition ) )
        using( RegistryKey asmKey = key.OpenSubKey( @"ToolboxControlsInstaller\" + FullName ) )
        using( RegistryKey itemsKey = asmKey.OpenSubKey( "ItemCategories" ) ) {
          Assert.NotNull( key.GetValue( "ConfigurationChanged" ) );
          // The key's default value holds the tab name.
          Assert.Equal( "My Tab", asmKey.GetValue( "" ) );
          Assert.Equal( Dll, asmKey.GetValue( "CodeBase" ) );
          Assert.Equal( ".NETFramework,Version=v4.8", asmKey.GetValue( "TargetFramework" ) );
          // Both sides are sorted, so the order in which value names come back does not matter.
          Assert.Equal( Components.OrderBy( name => name ), itemsKey.GetValueNames().OrderBy( name => name ) );
          Assert.All( Components, name => Assert.Equal( "My Tab", itemsKey.GetValue( name ) ) );
        }
        using( RegistryKey asmKey = Registry.LocalMachine.OpenSubKey( VSKey + edition + @"\ToolboxControlsInstaller\" + builder.FullName ) )
        using( RegistryKey itemsKey = asmKey.OpenSubKey( "ItemCategories" ) ) {
          // An assembly without a TargetFrameworkAttribute still gets the value, as an empty
          // string.
          Assert.Equal( "", asmKey.GetValue( "TargetFramework" ) );
          Assert.Equal( "My Tab", itemsKey.GetValue( "NoFramework.Part" ) );
        }
      }
      using( RegistryKey key = Registry.LocalMachine.OpenSubKey( VSKey + @"VisualStudio\11.0" ) ) {
        Assert.Empty( key.GetSubKeyNames() );
        Assert.Null( key.GetValue( "ConfigurationChanged" ) );
      }
      // Nothing is written to the instance, since the CLSID key was not created.
      Assert.Empty( Directory.GetFileSystemEntries( Extensions( instance ) ) );
    }

    [Fact]
    public void UninstallRemovesOnlyThatAssemblysKey() {
      AddEdition( @"VisualStudio\14.0", true );
      string tciKey = VSKey + @"VisualStudio\14.0\ToolboxControlsInstaller\";
      // A second assembly's key proves that uninstall leaves keys of other assemblies alone.
      foreach( string name in new string[] { FullName, "Other" } ) {
        using( RegistryKey key = Registry.LocalMachine.CreateSubKey( tciKey + name ) )
          key.SetValue( "CodeBase", name );
      }
      // Uninstall still takes dll: to find the assembly's key name.
      Assert.Equal( 0, Run( null, "s", "u", "dll:" + Dll, "tab:My Tab" ) );
      Assert.Null( Registry.LocalMachine.OpenSubKey( tciKey + FullName ) );
      Assert.NotNull( Registry.LocalMachine.OpenSubKey( tciKey + "Other" ) );
    }

    /// <summary>
    /// Each line is an extra argument, both or neither of i and u, a repeated or empty tab, a
    /// missing tab, or a DLL path that does not exist.
    /// </summary>
    [Theory]
    [InlineData( "s i tab:T x" )]
    [InlineData( "s i u tab:T" )]
    [InlineData( "s u i tab:T" )]
    [InlineData( "s i tab:T tab:U" )]
    [InlineData( "s tab:T" )]
    [InlineData( "s u" )]
    [InlineData( "s u tab:" )]
    [InlineData( "s i dll:missing.dll tab:T" )]
    public void ArgumentErrorGivesExitCode1( string args ) {
      Assert.Equal( 1, Run( null, args.Split( ' ' ) ) );
    }

    [Fact]
    public void InstallWritesPkgdefInEachInstanceWithExtensions() {
      // With the CLSID key present the listed instances are written too.
      Registry.ClassesRoot.CreateSubKey( ClsidKey ).Close();
      string[] instances = { AddInstance( "vs1", true ), AddInstance( "vs2", true ) };
      string bare = AddInstance( "vs3", false );
      // The third path has no Extensions folder, so the program must skip it.
      Assert.Equal( 0, Run( string.Join( Path.PathSeparator.ToString(), instances[0], instances[1], bare ), "s", "i", "dll:" + Dll, "tab:My Tab" ) );
      // Left without its closing bracket so it matches both the assembly section and its
      // ItemCategories subsection.
      string section = @"[$RootKey$\ToolboxControlsInstaller\" + FullName;
      foreach( string instance in instances ) {
        Assert.True( File.Exists( Path.Combine( Extensions( instance ), "extensions.configurationchanged" ) ) );
        // The file goes in a folder named after the tab, under the instance's Extensions folder.
        string pkgdef = File.ReadAllText( Path.Combine( Extensions( instance ), "My Tab/product.pkgdef" ) );
        Assert.StartsWith( @"[$RootKey$\ToolboxControlsInstaller]", pkgdef );
        string nl = Environment.NewLine;
        // Lines of the assembly section in this order: default value as @, then CodeBase, then
        // TargetFramework, each ended by Environment.NewLine.
        Assert.Contains( section + "]" + nl + "@=\"My Tab\"" + nl + "\"CodeBase\"=\"" + Dll + "\"" + nl + "\"TargetFramework\"=\".NETFramework,Version=v4.8\"" + nl, pkgdef );
        Assert.Contains( section + @"\ItemCategories]" + nl, pkgdef );
        Assert.All( Components, name => Assert.Contains( "\"" + name + "\"=\"My Tab\"" + nl, pkgdef ) );
      }
      Assert.Empty( Directory.GetFileSystemEntries( bare ) );
    }

    [Fact]
    public void UninstallDeletesTheTabFolderInEachInstance() {
      Registry.ClassesRoot.CreateSubKey( ClsidKey ).Close();
      string[] instances = { AddInstance( "vs1", true ), AddInstance( "vs2", true ) };
      foreach( string instance in instances )
        File.WriteAllText( Path.Combine( Directory.CreateDirectory( Path.Combine( Extensions( instance ), "My Tab" ) ).FullName, "product.pkgdef" ), "" );
      // No dll: here; removing the tab folders from instances needs only the tab name.
      Assert.Equal( 0, Run( string.Join( Path.PathSeparator.ToString(), instances ), "s", "u", "tab:My Tab" ) );
      Assert.All( instances, instance => Assert.False( Directory.Exists( Path.Combine( Extensions( instance ), "My Tab" ) ) ) );
    }
  }
}
