// Stand-in for the Visual Studio setup configuration COM server, compiled in place of the real
// coclass (src/SetupConfigurationClass.cs) on builds off Windows, where there is no COM. It lists
// one setup instance per installation path in the environment variable VS_SETUP_INSTANCES
// (paths separated by Path.PathSeparator).
using System;
using System.IO;

namespace ToolboxUtility {
  public class SetupConfigurationClass : SetupConfiguration {
    public void Empty1() {
    }

    public void Empty2() {
    }

    public void Empty3() {
    }

    public IEnumSetupInstances EnumAllInstances() {
      string paths = Environment.GetEnvironmentVariable( "VS_SETUP_INSTANCES" ) ?? "";
      return new EnumSetupInstances( paths.Split( new char[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries ) );
    }

    public ulong ParseVersion( string version ) {
      return 0;
    }

    class EnumSetupInstances : IEnumSetupInstances {
      private string[] fPaths;
      private int fIndex = 0;

      public EnumSetupInstances( string[] paths ) {
        fPaths = paths;
      }

      // Fills rgelt with up to celt instances and tells how many it filled; 0 at the end.
      public void Next( int celt, ISetupInstance[] rgelt, out int pceltFetched ) {
        pceltFetched = 0;
        while( pceltFetched < celt && fIndex < fPaths.Length )
          rgelt[pceltFetched++] = new SetupInstance( fPaths[fIndex++] );
      }
    }

    class SetupInstance : ISetupInstance {
      private string fInstallationPath;

      public SetupInstance( string installationPath ) {
        fInstallationPath = installationPath;
      }

      public string GetInstallationPath() {
        return fInstallationPath;
      }

      public string GetInstanceId() {
        return null;
      }

      public void Empty1() {
      }

      public void Empty2() {
      }

      public string GetInstallationVersion() {
        return null;
      }

      public string GetDisplayName( int lcid = 0 ) {
        return null;
      }
    }
  }
}
