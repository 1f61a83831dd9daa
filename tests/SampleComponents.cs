/*
 * Supplies toolbox types of each kind the install test meets: four it expects listed and four it
 * expects skipped.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

// The test assembly is itself the control DLL that the tests install.
namespace ToolboxUtility.Tests {
  public class SampleButton : Button {
  }

  public class SampleUserControl : UserControl {
  }

  public class SampleComponent : Component {
  }

  /// <summary>
  /// Implements IComponent directly, without Component, yet is expected listed.
  /// </summary>
  public class Clock : IComponent {
    public ISite Site { get; set; }
    public event EventHandler Disposed;

    public void Dispose() {
      Disposed?.Invoke( this, EventArgs.Empty );
    }
  }

  /// <summary>
  /// Hidden by its attribute and expected skipped.
  /// </summary>
  [ToolboxItem( false )]
  public class HiddenButton : Button {
  }

  public abstract class AbstractComponent : Component {
  }

  public sealed class SealedComponent : Component {
  }

  public class NotAComponent {
  }
}
