using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace IxlaRen.UI
{
    /// <summary> 
    /// A user control for displaying a horizontal line separator
    /// </summary>
    public class HorizontalLine : System.Windows.Forms.UserControl
    {
        private Pen penDark;
        private Pen penLight;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public HorizontalLine()
        {
            // Two rows, one for each line drawn in OnPaint.
            this.Height= 2;

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // System colours are captured once here, so later colour scheme changes are not
            // reflected.
            this.penDark = new Pen( SystemColors.ControlDark);
            this.penLight = new Pen( SystemColors.ControlLightLight );
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                this.penDark.Dispose();
                this.penLight.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // HorizontalLine
            // 
            this.Name = "HorizontalLine";
            this.Size = new System.Drawing.Size(100, 2);
        }
        #endregion

        /// <summary>
        /// Dark line on row 0 and light line on row 1 give an etched look. Rows beyond 1 stay
        /// empty, so a 9-pixel-high control shows the line at its top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.DrawLine( this.penDark, new Point(0,0), new Point(this.Width, 0));
            g.DrawLine( this.penLight, new Point(0,1), new Point(this.Width, 1));
        }
    }
}
