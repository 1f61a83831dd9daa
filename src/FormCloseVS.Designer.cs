namespace ToolboxUtility {
  partial class FormCloseVS {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing ) {
      if( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.labelMessage = new System.Windows.Forms.Label();
      this.buttonClose = new System.Windows.Forms.Button();
      this.buttonContinue = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // labelMessage
      // 
      this.labelMessage.Location = new System.Drawing.Point( 12, 12 );
      this.labelMessage.Name = "labelMessage";
      this.labelMessage.Size = new System.Drawing.Size( 400, 40 );
      this.labelMessage.TabIndex = 0;
      this.labelMessage.Text = "Visual Studio is running. Please close it before its toolbox is changed.";
      // 
      // buttonClose
      // 
      this.buttonClose.Location = new System.Drawing.Point( 12, 64 );
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size( 160, 28 );
      this.buttonClose.TabIndex = 1;
      this.buttonClose.Text = "Close Visual Studio";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new System.EventHandler( this.OnClick_Close );
      // 
      // buttonContinue
      // 
      this.buttonContinue.Location = new System.Drawing.Point( 202, 64 );
      this.buttonContinue.Name = "buttonContinue";
      this.buttonContinue.Size = new System.Drawing.Size( 100, 28 );
      this.buttonContinue.TabIndex = 2;
      this.buttonContinue.Text = "Continue";
      this.buttonContinue.UseVisualStyleBackColor = true;
      this.buttonContinue.Click += new System.EventHandler( this.OnClick_Continue );
      // 
      // buttonCancel
      // 
      this.buttonCancel.Location = new System.Drawing.Point( 312, 64 );
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size( 100, 28 );
      this.buttonCancel.TabIndex = 3;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler( this.OnClick_Cancel );
      // 
      // FormCloseVS
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size( 424, 104 );
      this.Controls.Add( this.buttonCancel );
      this.Controls.Add( this.buttonContinue );
      this.Controls.Add( this.buttonClose );
      this.Controls.Add( this.labelMessage );
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormCloseVS";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Load += new System.EventHandler( this.FormCloseVS_Load );
      this.ResumeLayout( false );

    }

    #endregion

    private System.Windows.Forms.Label labelMessage;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.Button buttonContinue;
    private System.Windows.Forms.Button buttonCancel;
  }
}
