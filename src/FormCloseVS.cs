/*
 * Modal warning dialog whose DialogResult tells the caller how to go on: Continue and Close return
 * OK, Cancel returns Abort, and Close first shuts the listed Visual Studio processes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ToolboxUtility {
  public partial class FormCloseVS : Form {
    public FormCloseVS() {
      InitializeComponent();
    }

    private void FormCloseVS_Load( object sender, EventArgs e ) {
      Text = Application.ProductName + " - Warning";
    }

    private void OnClick_Continue( object sender, EventArgs e ) {
      DialogResult = DialogResult.OK;
    }

    private void OnClick_Cancel( object sender, EventArgs e ) {
      DialogResult = DialogResult.Abort;
    }

    private void OnClick_Close( object sender, EventArgs e ) {
      foreach( Process process in VSProcesses.GetList() ) {
        process.CloseMainWindow();
        // WaitForExit has no timeout, so the dialog blocks until each process has exited, one
        // after another.
        process.WaitForExit();
      }
      DialogResult = DialogResult.OK;
    }

  }
}
