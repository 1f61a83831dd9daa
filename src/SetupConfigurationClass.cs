/*
 * Declares an empty COM-imported class bound to a fixed GUID.
 */
using System.Runtime.InteropServices;

namespace ToolboxUtility {
  [ComImport, Guid( "177F0C4A-1CD3-4DE7-A32C-71DBBB9FA36D" )]
  public class SetupConfigurationClass {
  }
}
