/*
 * Shows the dialog modally and clicks one button by its caption, checking the result that
 * ShowDialog returns for it.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ToolboxUtility.Tests {
  public class FormCloseVSTests {
    [Theory]
    [InlineData( "Cancel", DialogResult.Abort )]
    [InlineData( "Close Visual Studio", DialogResult.OK )]
    public void ButtonClosesTheShownDialogWithItsResult( string buttonText, DialogResult expected ) {
      using( FormCloseVS form = new FormCloseVS() ) {
        // The click runs from Shown because ShowDialog blocks until the form closes; Single throws
        // if a caption is missing or repeated.
        form.Shown += ( sender, e ) => form.Controls.OfType<Button>().Single( b => b.Text == buttonText ).PerformClick();
        Assert.Equal( expected, form.ShowDialog() );
      }
    }
  }
}
