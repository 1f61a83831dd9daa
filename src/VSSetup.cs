using System;
using System.Runtime.InteropServices;

// REF: https://github.com/Microsoft/vs-setup-samples/tree/master/Setup.Configuration
// REF: https://github.com/Microsoft/vs-setup-samples/blob/master/Setup.Configuration/Setup.Configuration/Interop.cs

namespace ToolboxUtility {
  [ComImport, Guid( "6380BCFF-41D3-4B2E-8B2E-BF8A6810C848" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  public interface IEnumSetupInstances {
    void Next( [In, MarshalAs( UnmanagedType.U4 )] int celt, [Out, MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface )] ISetupInstance[] rgelt, [MarshalAs( UnmanagedType.U4 )] out int pceltFetched );
  }

  [ComImport, Guid( "26AAB78C-4A60-49D6-AF3B-3C35BC93365D" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  public interface ISetupConfiguration2 {
    // We do not need other methods, so don't need to make a full exposure.
    void Empty1();
    void Empty2();
    void Empty3();

    // ISetupConfiguration2
    [return: MarshalAs( UnmanagedType.Interface )]
    IEnumSetupInstances EnumAllInstances();
  }

  /// <summary>
  /// The CoClass attribute lets 'new SetupConfiguration()' create the COM object, whose CLSID is
  /// the one checked in ProcessVS2017AndLater; the object is then cast to this interface, so its
  /// GUID is that of ISetupConfiguration, which the object implements.
  /// </summary>
  [CoClass( typeof( SetupConfigurationClass ) )]
  [ComImport, Guid( "42843719-DB4C-46C2-8E7C-64F1816EFD5B" )]
  public interface SetupConfiguration : ISetupConfiguration2, ISetupHelper {
  }

  [ComImport, Guid( "42B21B78-6192-463E-87BF-D577838F1D5C" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  public interface ISetupHelper {
    ulong ParseVersion( [In, MarshalAs( UnmanagedType.LPWStr )] string version );
  }

  [ComImport, Guid( "B41463C3-8866-43B5-BC33-2B0676F7F42E" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  public interface ISetupInstance {
    [return: MarshalAs( UnmanagedType.BStr )]
    string GetInstanceId( );

    /// <summary>
    /// Placeholder slots that keep GetInstallationPath at its native vtable position.
    /// </summary>
    void Empty1( );
    void Empty2( );

    [return: MarshalAs( UnmanagedType.BStr )]
    string GetInstallationPath( );

    [return: MarshalAs( UnmanagedType.BStr )]
    string GetInstallationVersion( );

    [return: MarshalAs( UnmanagedType.BStr )]
    string GetDisplayName( [In, MarshalAs( UnmanagedType.U4 )] int lcid = 0 );
  }

}
