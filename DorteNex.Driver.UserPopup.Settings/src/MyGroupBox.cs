/*
 * Draws a group-box look on a plain UserControl: a light gray border that starts 12 pixels down,
 * and a title painted over a patch of background colour that hides the border behind the text. The
 * ParentControlDesigner attribute lets the forms designer drop child controls into it, and the top
 * padding of 10 keeps docked children below the title.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DorteNex.Driver.UserPopup
{
    [Designer(typeof(ParentControlDesigner))]
    public class MyGroupBox : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        public MyGroupBox()
        {
            InitializeComponent();
        }

        [Category("Appearance")]
        public string Title { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Width-1 and Height-13 keep the right and bottom edges inside the client area, e.g.
            // Height 202 gives a rectangle from y=12 to y=201.
            e.Graphics.DrawRectangle(Pens.LightGray, 0, 12, this.Width - 1, this.Height - 13);
            SizeF sz = e.Graphics.MeasureString(this.Title ?? "", this.Font);
            using (var brush = new SolidBrush(this.BackColor))
            {
                // The patch is 8 pixels wider and taller than the measured title, starting at
                // x=20, so the text drawn at (24,4) has a 4-pixel margin of background around it.
                e.Graphics.FillRectangle(brush, new RectangleF(20, 0, sz.Width + 8, sz.Height + 8));
            }
            using (var brush = new SolidBrush(this.ForeColor))
            {
                e.Graphics.DrawString(this.Title ?? "", this.Font, brush, 24, 4);
            }
            // The base call comes after the custom drawing, so any Paint event handlers draw on
            // top of the border and title.
            base.OnPaint(e);
        }

        /// <summary>
        /// 使用されているリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージリソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MyGroupBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MyGroupBox";
            this.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.Size = new System.Drawing.Size(389, 202);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
