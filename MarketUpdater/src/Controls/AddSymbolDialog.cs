/*
 * Lets the user pick symbols from a checklist: the caller fills the list with AddSymbols, shows
 * the form, and after Ok closes it with DialogResult.OK, reads the checked entries from
 * SelectedSymbols.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace MarketUpdater.Controls {
  /// <summary>
  /// dialog to add a symbol to the monitor
  /// </summary>
  public class AddSymbolDialog : System.Windows.Forms.Form{
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Filled only by the Ok click; closing the dialog any other way leaves it unchanged.
    /// </summary>
    private ArrayList m_selectedSymbols = new ArrayList();
    private System.Windows.Forms.Button m_okButton;
    private System.Windows.Forms.CheckedListBox m_listBox;
    /// <summary>
    /// symbols selected from the list within the dialog
    /// </summary>
    public ArrayList SelectedSymbols{
      get{
        // Returns the dialog's own list, so caller changes affect it.
        return m_selectedSymbols;
      }
    }

    /// <summary>
    /// ctor
    /// </summary>
    public AddSymbolDialog(){
      InitializeComponent();
    }

    protected override void Dispose( bool disposing ){
      if( disposing ){
        if(components != null){
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent(){
      this.m_okButton = new System.Windows.Forms.Button();
      this.m_listBox = new System.Windows.Forms.CheckedListBox();
      this.SuspendLayout();
      // 
      // m_okButton
      // 
      this.m_okButton.Location = new System.Drawing.Point(208, 8);
      this.m_okButton.Name = "m_okButton";
      this.m_okButton.TabIndex = 0;
      this.m_okButton.Text = "Ok";
      this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
      // 
      // m_listBox
      // 
      this.m_listBox.Dock = System.Windows.Forms.DockStyle.Left;
      this.m_listBox.Location = new System.Drawing.Point(0, 0);
      this.m_listBox.Name = "m_listBox";
      this.m_listBox.Size = new System.Drawing.Size(192, 259);
      this.m_listBox.TabIndex = 1;
      // 
      // AddSymbolDialog
      // 
      this.AcceptButton = this.m_okButton;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(296, 262);
      this.Controls.Add(this.m_listBox);
      this.Controls.Add(this.m_okButton);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddSymbolDialog";
      this.ShowInTaskbar = false;
      this.Text = "Add Symbol...";
      this.TopMost = true;
      this.ResumeLayout(false);
    }

    /// <summary>
    /// add symbols to show up the list box
    /// </summary>
    public void AddSymbols( ArrayList symbols ){
      // Each element must be a string, or the foreach cast throws InvalidCastException.
      foreach( string symbol in symbols ){
        m_listBox.Items.Add( symbol );
      }
    }

    private void m_okButton_Click( object sender, System.EventArgs e ){
      // Copies the text of each checked item, in list order.
      foreach( object o in m_listBox.CheckedItems ){
        m_selectedSymbols.Add( o.ToString() );
      }
      DialogResult = DialogResult.OK;
      Close();
    }
  }
}
