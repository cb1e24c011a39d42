/*
 * Shows a legal disclaimer with agree and disagree buttons and a "do not show again" checkbox, and
 * reports the choice to the caller through DialogResult. Agreeing returns Yes and saves
 * ShowDisclaimer as the inverse of the checkbox. Disagreeing returns No and leaves the settings
 * untouched. Control bounds are set once in the constructor and again on every Resize, using fixed
 * pixel rectangles chosen for the current screen orientation. The VGA rectangles are the QVGA ones
 * doubled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Quanonor.PocketPC.TheLibrary.Screen;
using ScreenOrientation = Quanonor.PocketPC.TheLibrary.Screen.ScreenOrientation;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
	/// <summary>
	/// Display the disclaimer the first time the program runs.
	/// </summary>
	public class DisclaimerForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Its Checked state is read only when the user agrees.
		/// </summary>
		private System.Windows.Forms.CheckBox doNotShowDisclaimerCheckBox;
		private System.Windows.Forms.Button agreeButton;
		private System.Windows.Forms.Label disclaimerLabel;
		private System.Windows.Forms.Button disagreeButton;

		/// <summary>
		/// Shared text, copied into the label by each new form.
		/// </summary>
		internal static readonly string Disclaimer =
			"This program is provided 'AS IS' without warranty of any kind, either expressed implied, "
			+ "including, but not limited to, the implied warranties of merchantability and fitness for "
			+ "a particular purpose. The entire risk as to the quality and performance of the program is "
			+ "with you.\r\n\r\n"
			+ "In no event shall Quanonor Consultant Group be liable to you for any damages, "
			+ "including any lost profits, lost savings or other indirect, incidental or consequential "
			+ "damages arising out of the use or inability to use such program.\r\n\r\n"
			+ "By clicking \"I Agree\" button, you understand that this program serves solely as a tool "
			+ "to obtain statistics from nearby wireless LAN access points. You also agree any information "
			+ "obtained from this program should not be used to intervening operation of these networks.";

		public DisclaimerForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The label exists only after InitializeComponent, so the text is assigned here.
			disclaimerLabel.Text = Disclaimer;
			// The first layout runs here because Resize has not fired yet, so the opening bounds
			// already match the orientation.
			LayoutComponent();
			Resize += new EventHandler(DisclaimerForm_Resize);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.doNotShowDisclaimerCheckBox = new System.Windows.Forms.CheckBox();
			this.agreeButton = new System.Windows.Forms.Button();
			this.disagreeButton = new System.Windows.Forms.Button();
			this.disclaimerLabel = new System.Windows.Forms.Label();
			// 
			// doNotShowDisclaimerCheckBox
			// 
			this.doNotShowDisclaimerCheckBox.Location = new System.Drawing.Point(8, 248);
			this.doNotShowDisclaimerCheckBox.Size = new System.Drawing.Size(208, 20);
			this.doNotShowDisclaimerCheckBox.Text = "&Do not show disclaimer next time";
			// 
			// agreeButton
			// 
			this.agreeButton.Location = new System.Drawing.Point(8, 224);
			this.agreeButton.Text = "I &Agree";
			this.agreeButton.Click += new System.EventHandler(this.agreeButton_Click);
			// 
			// disagreeButton
			// 
			this.disagreeButton.Location = new System.Drawing.Point(160, 224);
			this.disagreeButton.Text = "I &Disagree";
			this.disagreeButton.Click += new System.EventHandler(this.disagreeButton_Click);
			// 
			// disclaimerLabel
			// 
			this.disclaimerLabel.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.disclaimerLabel.Location = new System.Drawing.Point(8, 8);
			this.disclaimerLabel.Size = new System.Drawing.Size(224, 208);
			// 
			// DisclaimerForm
			// 
			this.ControlBox = false;
			this.Controls.Add(this.disclaimerLabel);
			this.Controls.Add(this.agreeButton);
			this.Controls.Add(this.doNotShowDisclaimerCheckBox);
			this.Controls.Add(this.disagreeButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ClientSize = new System.Drawing.Size(OrientationAware.GetScreenWidth(), OrientationAware.GetScreenHeight());
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Text = "Disclaimer";
		}

		private void agreeButton_Click(object sender, System.EventArgs e)
		{
			// MainForm_Load reads this value from ShowDialog, and only a No result makes it exit.
			DialogResult = DialogResult.Yes;

			// record user's decision
			Settings.Default.ShowDisclaimer = !doNotShowDisclaimerCheckBox.Checked;
			// The setting is saved at once, so a checked box stops this form from opening on the
			// next start.
			Settings.Default.Save();

			Close();
		}

		private void disagreeButton_Click(object sender, System.EventArgs e)
		{
			// Settings are not touched, so the disclaimer appears again on the next run.
			DialogResult = DialogResult.No;
			Close();
		}

		private void DisclaimerForm_Resize(object sender, EventArgs args)
		{
			LayoutComponent();
		}

		private void LayoutComponent()
		{
			// An orientation outside these six cases leaves every control where it was.
			switch (OrientationAware.GetOrientation())
			{
				case ScreenOrientation.QvgaPortrait:
					LayoutComponentForQvgaPortrait();
					break;
				case ScreenOrientation.QvgaLandscape:
					LayoutComponentForQvgaLandscape();
					break;
				case ScreenOrientation.QvgaSquare:
					LayoutComponentForQvgaSquare();
					break;
				case ScreenOrientation.VgaPortrait:
					LayoutComponentForVgaPortrait();
					break;
				case ScreenOrientation.VgaLandscape:
					LayoutComponentForVgaLandscape();
					break;
				case ScreenOrientation.VgaSquare:
					LayoutComponentForVgaSquare();
					break;
			}
		}

		/// <summary>
		/// The label is 8 + 224 = 232 pixels wide, which leaves an 8 pixel margin on a 240 pixel
		/// screen. The buttons take 8..80 and 160..232.
		/// </summary>
		private void LayoutComponentForQvgaPortrait()
		{
			disclaimerLabel.Bounds = new Rectangle(8, 8, 224, 208);
			agreeButton.Bounds = new Rectangle(8, 224, 72, 20);
			doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8, 248, 208, 20);
			disagreeButton.Bounds = new Rectangle(160, 224, 72, 20);
		}

		private void LayoutComponentForQvgaLandscape()
		{
			// The landscape screen is only 240 pixels tall, so the text takes its full width.
			disclaimerLabel.Bounds = new Rectangle(8, 8, 304, 152);
			// The buttons start at the label's bottom (8 + 152 = 160) plus an 8 pixel gap. The
			// checkbox sits 8 pixels below the 20 pixel buttons.
			agreeButton.Bounds = new Rectangle(8, 168, 72, 20);
			doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8, 196, 208, 20);
			disagreeButton.Bounds = new Rectangle(240, 168, 72, 20);
		}

		/// <summary>
		/// Uses the same rectangles as QVGA portrait.
		/// </summary>
		private void LayoutComponentForQvgaSquare()
		{
			disclaimerLabel.Bounds = new Rectangle(8, 8, 224, 208);
			agreeButton.Bounds = new Rectangle(8, 224, 72, 20);
			doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8, 248, 208, 20);
			disagreeButton.Bounds = new Rectangle(160, 224, 72, 20);
		}

		/// <summary>
		/// Every value is the QVGA portrait value doubled. For example, the label at (8, 8, 224,
		/// 208) becomes (16, 16, 448, 416).
		/// </summary>
		private void LayoutComponentForVgaPortrait()
		{
			disclaimerLabel.Bounds = new Rectangle(16, 16, 448, 416);
			agreeButton.Bounds = new Rectangle(16, 448, 144, 40);
			doNotShowDisclaimerCheckBox.Bounds = new Rectangle(16, 496, 416, 40);
			disagreeButton.Bounds = new Rectangle(320, 448, 144, 40);
		}

		private void LayoutComponentForVgaLandscape()
		{
			disclaimerLabel.Bounds = new Rectangle(16, 16, 608, 304);
			agreeButton.Bounds = new Rectangle(16, 336, 144, 40);
			doNotShowDisclaimerCheckBox.Bounds = new Rectangle(16, 392, 416, 40);
			disagreeButton.Bounds = new Rectangle(480, 336, 144, 40);
		}

		/// <summary>
		/// Uses the same rectangles as VGA portrait.
		/// </summary>
		private void LayoutComponentForVgaSquare()
		{
			disclaimerLabel.Bounds = new Rectangle(16, 16, 448, 416);
			agreeButton.Bounds = new Rectangle(16, 448, 144, 40);
			doNotShowDisclaimerCheckBox.Bounds = new Rectangle(16, 496, 416, 40);
			disagreeButton.Bounds = new Rectangle(320, 448, 144, 40);
		}
	}
}
