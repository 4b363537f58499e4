using System.Windows.Forms;

namespace Zonal_OCR
{
    /// <summary>
    /// Shows the recognised text; Form1 sets the label's text and sizes the panel to it, and the
    /// form scrolls when the panel is larger.
    /// </summary>
    public class Form2 : Form
    {
        public Panel panel1;
        public Label labelOcrText;

        public Form2()
        {
            this.panel1 = new Panel();
            this.labelOcrText = new Label();
            this.panel1.Controls.Add(this.labelOcrText);
            this.panel1.AutoSize = true;
            this.labelOcrText.AutoSize = true;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.panel1);
            this.Text = "OCR Text";
        }
    }
}
