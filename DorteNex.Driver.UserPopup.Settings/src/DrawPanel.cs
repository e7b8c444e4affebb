/*
 * Panel that paints a one-pixel border just inside its edges, gray when enabled and light gray
 * when disabled.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DorteNex.Driver.UserPopup {
	internal class DrawPanel : Panel {
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if (Enabled)
				e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
			else
				e.Graphics.DrawRectangle(Pens.LightGray, 0, 0, Width - 1, Height - 1);
		}
	}
}
