/*
 * A welcome screen shows a title, an introduction, a red caution, a display hint, a signature line
 * and an OK button that closes the form. InitializeComponent creates the six controls with their
 * fonts, texts and starting positions, and sizes the client area from OrientationAware's screen
 * width and height. LayoutComponent then reads the current orientation and assigns fixed bounds
 * for that case. The constructor runs these two in that order, because the layout methods use
 * controls that InitializeComponent creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Quanonor.PocketPC.TheLibrary.Screen;
using ScreenOrientation = Quanonor.PocketPC.TheLibrary.Screen.ScreenOrientation;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
	/// <summary>
	/// The welcome screen picks hard-coded control bounds for each screen size and orientation, and
	/// lays them out again on every resize.
	/// </summary>
	public class WelcomeForm : Form
	{
		/// <summary>
		/// These fields stay null until InitializeComponent runs, and every layout method sets
		/// their Bounds directly.
		/// </summary>
		private Button okButton;
		private Label welcomeTextLabel;
		private Label cautionLabel;
		private Label visibilityLabel;
		private Label signatureLabel;
		private Label titleLabel;

		// constructor
		public WelcomeForm()
		{
			InitializeComponent();
			// Layout runs after InitializeComponent, so its bounds replace the designer positions
			// set there.
			LayoutComponent();

			// Resize is hooked after the first layout, so rotating the device re-lays out the
			// controls.
			this.Resize += WelcomeForm_Resize;
		}

		// dispose
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region InitializeComponent
		/// <summary>
		/// No Size is set for okButton here, so it keeps the default Button size until a layout
		/// method sets its Bounds. ClientSize is read from the screen only once, at construction.
		/// </summary>
		private void InitializeComponent()
		{
			this.okButton = new Button();
			this.titleLabel = new Label();
			this.welcomeTextLabel = new Label();
			this.cautionLabel = new Label();
			this.visibilityLabel = new Label();
			this.signatureLabel = new Label();

			// 
			// okButton
			//
			this.okButton.Location = new Point(160, 264);
			this.okButton.Text = "OK";
			this.okButton.Click += new EventHandler(okButton_Click);

			// 
			// titleLabel
			//
			this.titleLabel.Font = new Font("Tahoma", 12F, FontStyle.Bold);
			this.titleLabel.Location = new Point(8, 8);
			this.titleLabel.Size = new Size(224, 20);
			this.titleLabel.Text = "Welcome to WiFi Graph";
			this.titleLabel.TextAlign = ContentAlignment.TopCenter;

			// 
			// welcomeTextLabel
			//
			this.welcomeTextLabel.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.welcomeTextLabel.Location = new Point(8, 38);
			this.welcomeTextLabel.Size = new Size(224, 82);
			this.welcomeTextLabel.Text = "Thanks for choosing the WiFi Graph. As the program is still in early beta phase, some devices may not be supported at this moment. But sooner, we will add support on more Wireless LAN device. So be sure to check out our website for further details.";

			// 
			// cautionLabel
			//
			this.cautionLabel.Font = new Font("Tahoma", 8F, FontStyle.Bold);
			this.cautionLabel.ForeColor = Color.Red;
			this.cautionLabel.Location = new Point(8, 130);
			this.cautionLabel.Size = new Size(224, 54);
			this.cautionLabel.Text = "CAUTION: Scanning process will interrupt all Wireless LAN access, so please disconnect all services before continue.";

			// 
			// visibilityLabel
			//
			this.visibilityLabel.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.visibilityLabel.Location = new Point(8, 192);
			this.visibilityLabel.Size = new Size(224, 32);
			this.visibilityLabel.Text = "If you device supports ClearType technology, please enable it to enhance the visibility.";

			// 
			// signatureLabel
			//
			this.signatureLabel.Font = new Font("Tahoma", 8F, FontStyle.Bold | FontStyle.Italic);
			this.signatureLabel.Location = new Point(72, 232);
			this.signatureLabel.Size = new Size(160, 20);
			this.signatureLabel.Text = "Quanonor Programming Team";

			this.Controls.Add(this.signatureLabel);
			this.Controls.Add(this.visibilityLabel);
			this.Controls.Add(this.cautionLabel);
			this.Controls.Add(this.welcomeTextLabel);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.okButton);

			this.ClientSize = new System.Drawing.Size(OrientationAware.GetScreenWidth(), OrientationAware.GetScreenHeight());
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Text = "Welcome";
		}
		#endregion

		#region okButton_Click
		private void okButton_Click(object sender, EventArgs e)
		{
			// Clicking OK is the only exit this form's own code provides.
			this.Close();
		}
		#endregion

		#region WelcomeForm_Resize
		private void WelcomeForm_Resize(object sender, EventArgs args)
		{
			// LayoutComponent asks for the orientation again on each call, so the bounds follow
			// the device's current orientation. The client size set in InitializeComponent is not
			// recomputed here.
			LayoutComponent();
		}
		#endregion

		#region LayoutComponent
		private void LayoutComponent()
		{
			// Orientations without a case here leave the controls where they were.
			switch (OrientationAware.GetOrientation())
			{
				// For example, on a QVGA portrait screen the OK button goes to 160,264 with size
				// 72x20.
				case ScreenOrientation.QvgaPortrait:
					LayoutComponentForQvgaPortrait();
					break;

				case ScreenOrientation.QvgaLandscape:
					LayoutComponentForQvgaLandscape();
					break;

				// QvgaSquare uses exactly the portrait bounds, so switching between these two
				// orientations moves nothing.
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
		#endregion

		#region LayoutComponentForQvgaPortrait()
		private void LayoutComponentForQvgaPortrait()
		{
			// The three QVGA layouts match the designer positions in InitializeComponent.
			this.signatureLabel.Bounds = new Rectangle(72, 232, 160, 20);
			this.visibilityLabel.Bounds = new Rectangle(8, 192, 224, 32);
			this.cautionLabel.Bounds = new Rectangle(8, 130, 224, 54);
			this.welcomeTextLabel.Bounds = new Rectangle(8, 38, 224, 82);
			this.titleLabel.Bounds = new Rectangle(8, 8, 224, 20);
			// 160 + 72 = 232, so the button's right edge lines up with the labels' right edge,
			// since 8 + 224 = 232.
			this.okButton.Bounds = new Rectangle(160, 264, 72, 20);
		}
		#endregion

		#region LayoutComponentForQvgaLandscape()
		private void LayoutComponentForQvgaLandscape()
		{
			// The landscape screen is only 240 pixels tall, so the labels take its full width.
			this.signatureLabel.Bounds = new Rectangle(152, 186, 160, 20);
			this.visibilityLabel.Bounds = new Rectangle(8, 150, 304, 32);
			this.cautionLabel.Bounds = new Rectangle(8, 100, 304, 46);
			this.welcomeTextLabel.Bounds = new Rectangle(8, 32, 304, 64);
			this.titleLabel.Bounds = new Rectangle(8, 8, 304, 20);
			// 240 + 72 = 312, so the button's right edge lines up with the widened labels, since 8
			// + 304 = 312.
			this.okButton.Bounds = new Rectangle(240, 212, 72, 20);
		}
		#endregion

		#region LayoutComponentForQvgaSquare()
		private void LayoutComponentForQvgaSquare()
		{
			this.signatureLabel.Bounds = new Rectangle(72, 232, 160, 20);
			this.visibilityLabel.Bounds = new Rectangle(8, 192, 224, 32);
			this.cautionLabel.Bounds = new Rectangle(8, 130, 224, 54);
			this.welcomeTextLabel.Bounds = new Rectangle(8, 38, 224, 82);
			this.titleLabel.Bounds = new Rectangle(8, 8, 224, 20);
			this.okButton.Bounds = new Rectangle(160, 264, 72, 20);
		}
		#endregion

		#region LayoutComponentForVgaPortrait()
		private void LayoutComponentForVgaPortrait()
		{
			// The VGA layouts are the QVGA bounds doubled, for example the OK button at 160,264
			// size 72x20 becomes 320,528 size 144x40.
			this.signatureLabel.Bounds = new Rectangle(144, 464, 320, 40);
			this.visibilityLabel.Bounds = new Rectangle(16, 384, 448, 64);
			this.cautionLabel.Bounds = new Rectangle(16, 260, 448, 108);
			this.welcomeTextLabel.Bounds = new Rectangle(16, 76, 448, 164);
			this.titleLabel.Bounds = new Rectangle(16, 16, 448, 40);
			this.okButton.Bounds = new Rectangle(320, 528, 144, 40);
		}
		#endregion

		#region LayoutComponentForVgaLandscape()
		private void LayoutComponentForVgaLandscape()
		{
			// The QVGA landscape bounds doubled, to fit a screen 480 pixels tall.
			this.signatureLabel.Bounds = new Rectangle(304, 372, 320, 40);
			this.visibilityLabel.Bounds = new Rectangle(16, 300, 608, 64);
			this.cautionLabel.Bounds = new Rectangle(16, 200, 608, 92);
			this.welcomeTextLabel.Bounds = new Rectangle(16, 64, 608, 128);
			this.titleLabel.Bounds = new Rectangle(16, 16, 608, 40);
			this.okButton.Bounds = new Rectangle(480, 424, 144, 40);
		}
		#endregion

		#region LayoutComponentForVgaSquare()
		private void LayoutComponentForVgaSquare()
		{
			// These bounds repeat those of VGA portrait, just as QVGA square repeats QVGA
			// portrait.
			this.signatureLabel.Bounds = new Rectangle(144, 464, 320, 40);
			this.visibilityLabel.Bounds = new Rectangle(16, 384, 448, 64);
			this.cautionLabel.Bounds = new Rectangle(16, 260, 448, 108);
			this.welcomeTextLabel.Bounds = new Rectangle(16, 76, 448, 164);
			this.titleLabel.Bounds = new Rectangle(16, 16, 448, 40);
			this.okButton.Bounds = new Rectangle(320, 528, 144, 40);
		}
		#endregion
	}
}
