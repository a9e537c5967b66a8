/*
 * Shows a fixed getting-started guide in a read-only style dialog with a single Ok button. The
 * designer method builds the controls, then the constructor loads the formatted guide text into
 * the rich text box, so the text can only be set after the controls exist. Closing the dialog is
 * the only interaction: the Ok button, Enter and Esc all end it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MarketUpdater.Forms
{
	/// <summary>
	/// Dialog that holds a rich text box filling the top of the client area and an Ok button
	/// centred below it.
	/// </summary>
	public class GettingStarted : System.Windows.Forms.Form
	{
		/// <summary>
		/// Displays the guide; its Rtf content is assigned in the constructor, not in the designer
		/// code.
		/// </summary>
		private System.Windows.Forms.RichTextBox m_richTextBox;
		private System.Windows.Forms.Button m_okButton;
		/// <summary>
		/// Designer component container; it stays null here because no components are added to it,
		/// which is why Dispose checks it before use.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GettingStarted()
		{
			// Must run first: it creates the rich text box and button, and the Rtf assignment
			// below would dereference a null field without it.
			InitializeComponent();

			// The RTF markup carries its own fonts, colours, paragraphs and a hyperlink field, so
			// formatting comes from this string rather than from control properties. It gives the
			// setup steps (choosing a destination folder, adding index and custom folders, picking
			// a CSV field format), a usage disclaimer that Ok accepts, and a note that this
			// version works only for a limited time.
			m_richTextBox.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\uc1\\deff0\\stshfdbch0\\stshfloch0\\stshfhich0\\stshfbi0\\deflang1033\\deflangfe1033{\\fonttbl{\\f0\\froman\\fcharset0\\fprq2{\\*\\panose 02020603050405020304}Times New Roman;}{\\f36\\froman\\fcharset238\\fprq2 Times New Roman CE;}\n{\\f37\\froman\\fcharset204\\fprq2 Times New Roman Cyr;}{\\f39\\froman\\fcharset161\\fprq2 Times New Roman Greek;}{\\f40\\froman\\fcharset162\\fprq2 Times New Roman Tur;}{\\f41\\froman\\fcharset177\\fprq2 Times New Roman (Hebrew);}\n{\\f42\\froman\\fcharset178\\fprq2 Times New Roman (Arabic);}{\\f43\\froman\\fcharset186\\fprq2 Times New Roman Baltic;}{\\f44\\froman\\fcharset163\\fprq2 Times New Roman (Vietnamese);}}{\\colortbl;\\red0\\green0\\blue0;\\red0\\green0\\blue255;\\red0\\green255\\blue255;\n\\red0\\green255\\blue0;\\red255\\green0\\blue255;\\red255\\green0\\blue0;\\red255\\green255\\blue0;\\red255\\green255\\blue255;\\red0\\green0\\blue128;\\red0\\green128\\blue128;\\red0\\green128\\blue0;\\red128\\green0\\blue128;\\red128\\green0\\blue0;\\red128\\green128\\blue0;\n\\red128\\green128\\blue128;\\red192\\green192\\blue192;}{\\stylesheet{\\ql \\li0\\ri0\\widctlpar\\aspalpha\\aspnum\\faauto\\adjustright\\rin0\\lin0\\itap0 \\fs24\\lang1033\\langfe1033\\cgrid\\langnp1033\\langfenp1033 \\snext0 Normal;}{\\*\\cs10 \\additive \\ssemihidden \nDefault Paragraph Font;}{\\*\\ts11\\tsrowd\\trftsWidthB3\\trpaddl108\\trpaddr108\\trpaddfl3\\trpaddft3\\trpaddfb3\\trpaddfr3\\trcbpat1\\trcfpat1\\tscellwidthfts0\\tsvertalt\\tsbrdrt\\tsbrdrl\\tsbrdrb\\tsbrdrr\\tsbrdrdgl\\tsbrdrdgr\\tsbrdrh\\tsbrdrv \n\\ql \\li0\\ri0\\widctlpar\\aspalpha\\aspnum\\faauto\\adjustright\\rin0\\lin0\\itap0 \\fs20\\lang1024\\langfe1024\\cgrid\\langnp1024\\langfenp1024 \\snext11 \\ssemihidden Normal Table;}{\\*\\cs15 \\additive \\ul\\cf2 \\sbasedon10 \\styrsid9844411 Hyperlink;}}\n{\\*\\latentstyles\\lsdstimax156\\lsdlockeddef0}{\\*\\rsidtbl \\rsid6966223\\rsid9844411\\rsid12802264\\rsid16189115}{\\*\\generator Microsoft Word 11.0.5604;}{\\info{\\title Getting started with torvoRia daily version 1}{\\author John Sample}\n{\\operator John Sample}{\\creatim\\yr2004\\mo3\\dy6\\hr23\\min16}{\\revtim\\yr2004\\mo3\\dy6\\hr23\\min30}{\\version3}{\\edmins14}{\\nofpages1}{\\nofwords294}{\\nofchars1677}{\\*\\company Example Corp}{\\nofcharsws1968}{\\vern24689}}\n\\widowctrl\\ftnbj\\aenddoc\\noxlattoyen\\expshrtn\\noultrlspc\\dntblnsbdb\\nospaceforul\\formshade\\horzdoc\\dgmargin\\dghspace180\\dgvspace180\\dghorigin1800\\dgvorigin1440\\dghshow1\\dgvshow1\n\\jexpand\\viewkind1\\viewscale100\\pgbrdrhead\\pgbrdrfoot\\splytwnine\\ftnlytwnine\\htmautsp\\nolnhtadjtbl\\useltbaln\\alntblind\\lytcalctblwd\\lyttblrtgr\\lnbrkrule\\nojkernpunct\\rsidroot6966223 \\fet0\\sectd \\linex0\\endnhere\\sectlinegrid360\\sectdefaultcl\\sftnbj \n{\\*\\pnseclvl1\\pnucrm\\pnstart1\\pnindent720\\pnhang {\\pntxta .}}{\\*\\pnseclvl2\\pnucltr\\pnstart1\\pnindent720\\pnhang {\\pntxta .}}{\\*\\pnseclvl3\\pndec\\pnstart1\\pnindent720\\pnhang {\\pntxta .}}{\\*\\pnseclvl4\\pnlcltr\\pnstart1\\pnindent720\\pnhang {\\pntxta )}}\n{\\*\\pnseclvl5\\pndec\\pnstart1\\pnindent720\\pnhang {\\pntxtb (}{\\pntxta )}}{\\*\\pnseclvl6\\pnlcltr\\pnstart1\\pnindent720\\pnhang {\\pntxtb (}{\\pntxta )}}{\\*\\pnseclvl7\\pnlcrm\\pnstart1\\pnindent720\\pnhang {\\pntxtb (}{\\pntxta )}}{\\*\\pnseclvl8\n\\pnlcltr\\pnstart1\\pnindent720\\pnhang {\\pntxtb (}{\\pntxta )}}{\\*\\pnseclvl9\\pnlcrm\\pnstart1\\pnindent720\\pnhang {\\pntxtb (}{\\pntxta )}}\\pard\\plain \\ql \\li0\\ri0\\widctlpar\\aspalpha\\aspnum\\faauto\\adjustright\\rin0\\lin0\\itap0 \n\\fs24\\lang1033\\langfe1033\\cgrid\\langnp1033\\langfenp1033 {\\i\\insrsid6966223\\charrsid6966223 Getting started with torvoRia daily version 1.0\n\\par }{\\fs20\\insrsid6966223\\charrsid6966223 \n\\par To get started right away downloading free data, first choose a location to store your historical data.  A single folder has been created for you called }{\\b\\fs20\\insrsid6966223\\charrsid6966223 Nasdaq 100}{\\fs20\\insrsid6966223 . Right click it and select \n\\'93edit folder\\'94.  There, click the \\'93\\'85\\'94 next to the destination and select the directory on your computer to store the data.  After selecting it, hit the Ok button then hit the Update button to start downloading.\n\\par \n\\par The next step is to create folders to suit your interests.  You can start with folders that contain many of the common stock market indices by selecting from the main menu: \\'93Insert\\'94 then \\'93New Index Folder\\'85\\'94\n and then choose a selection.  After that, you must at least choose a destination folder as previously, then you can hit Ok then start downloading again with the Update button.\n\\par \n\\par }{\\fs20\\insrsid12802264 The next step is to develop your own custom folders with customized symbol lists.  You use \\'93Insert\\'94, \\'93New Folder\\'85\\'94\n then you must give the folder a name and at least one symbol.  These can be pasted in from any text source and it will only take the first symbol on each line so you can paste from almost any typical source including a web page.  Another customization is\n that each folder can be written do a different directory and/or with a different format.  The format is selectable using the \\'93\\'85\\'94 next to the format field.  There, you can move the various fields up and down\n to custom design a new format.  The fields are always separated with a comma (CSV format) for easy input to spreadsheets.}{\\fs20\\insrsid6966223 \n\\par }{\\fs20\\insrsid9844411 \n\\par Thanks for using this software, which is not guaranteed to not damage your computer in any way and }{\\fs20\\insrsid16189115 we are in no way responsible for anything good or bad caused by this software.  We test it thoroughly in house, but u\nse at your own risk.  Click the Ok button to accept this agreement.}{\\fs20\\insrsid9844411 \n\\par \n\\par }\\pard \\ql \\li0\\ri0\\widctlpar\\aspalpha\\aspnum\\faauto\\adjustright\\rin0\\lin0\\itap0\\pararsid9844411 {\\fs20\\insrsid9844411 This version will only work for a limited time so visit }{\\field\\flddirty{\\*\\fldinst {\\fs20\\insrsid9844411  HYPERLINK \"http://\nwww.torvoria.example\" }{\\fs20\\insrsid9844411\\charrsid7881013 }}{\\fldrslt {\\cs15\\fs20\\ul\\cf2\\insrsid9844411\\charrsid7881013 www.torvoria.example}}}{\\fs20\\insrsid9844411  to download the latest version!\n\\par }\\pard \\ql \\li0\\ri0\\widctlpar\\aspalpha\\aspnum\\faauto\\adjustright\\rin0\\lin0\\itap0 {\\fs20\\insrsid16189115 \n\\par Enjoy!}{\\fs20\\insrsid16189115\\charrsid6966223 \n\\par }}";
		}

		/// <summary>
		/// Standard designer dispose pattern: managed components are released only when called from
		/// Dispose rather than from the finalizer, then the base form cleans up its own handles.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Closing here also covers a modeless Show; when shown modally the button's DialogResult
		/// of Cancel already ends the dialog, and because the button is both AcceptButton and
		/// CancelButton, Enter and Esc reach the same result.
		/// </summary>
		private void m_okButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_richTextBox = new System.Windows.Forms.RichTextBox();
			this.m_okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_richTextBox
			// 
			this.m_richTextBox.Location = new System.Drawing.Point(0, 0);
			this.m_richTextBox.Name = "m_richTextBox";
			this.m_richTextBox.Size = new System.Drawing.Size(400, 408);
			this.m_richTextBox.TabIndex = 0;
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_okButton.Location = new System.Drawing.Point(168, 416);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(64, 32);
			this.m_okButton.TabIndex = 1;
			this.m_okButton.Text = "Ok";
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// GettingStarted
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_okButton;
			this.ClientSize = new System.Drawing.Size(400, 454);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_richTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GettingStarted";
			this.Text = "Getting started";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
