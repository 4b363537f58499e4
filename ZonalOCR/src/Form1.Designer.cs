using Welsavex.OCR.Api;

namespace ZonalOCR {
    public partial class Form1 {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.label6 = new System.Windows.Forms.Label();
            this.panelPageImage = new System.Windows.Forms.Panel();
            this.pictureBoxPage = new System.Windows.Forms.PictureBox();
            this.buttonShowAllText = new System.Windows.Forms.Button();
            this.buttonShowOcr = new System.Windows.Forms.Button();
            this.comboLanguages = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxPage = new System.Windows.Forms.ComboBox();
            this.comboBoxDespeckle = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxNoPictures = new System.Windows.Forms.CheckBox();
            this.checkBoxTables = new System.Windows.Forms.CheckBox();
            this.checkBoxDeskew = new System.Windows.Forms.CheckBox();
            this.checkBoxAutorotate = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonSource = new System.Windows.Forms.Button();
            this.textBoxSource = new System.Windows.Forms.TextBox();
            this.buttonOcr = new System.Windows.Forms.Button();
            this.panelPageImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPage)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(178, 47);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(510, 91);
            this.label6.TabIndex = 46;
            this.label6.Text = resources.GetString("label6.Text");
            // 
            // panelPageImage
            // 
            this.panelPageImage.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.panelPageImage.AutoScroll = true;
            this.panelPageImage.Controls.Add(this.pictureBoxPage);
            this.panelPageImage.Location = new System.Drawing.Point(10, 206);
            this.panelPageImage.Name = "panelPageImage";
            this.panelPageImage.Size = new System.Drawing.Size(677, 494);
            this.panelPageImage.TabIndex = 45;
            // 
            // pictureBoxPage
            // 
            this.pictureBoxPage.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxPage.Name = "pictureBoxPage";
            this.pictureBoxPage.Size = new System.Drawing.Size(612, 454);
            this.pictureBoxPage.TabIndex = 0;
            this.pictureBoxPage.TabStop = false;
            this.pictureBoxPage.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxPage_Paint);
            this.pictureBoxPage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBoxPage_MouseDown);
            this.pictureBoxPage.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxPage_MouseUp_1);
            this.pictureBoxPage.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBoxPage_MouseMove);
            // 
            // buttonShowAllText
            // 
            this.buttonShowAllText.Location = new System.Drawing.Point(288, 177);
            this.buttonShowAllText.Name = "buttonShowAllText";
            this.buttonShowAllText.Size = new System.Drawing.Size(105, 23);
            this.buttonShowAllText.TabIndex = 43;
            this.buttonShowAllText.Text = "Show All Text";
            this.buttonShowAllText.UseVisualStyleBackColor = true;
            this.buttonShowAllText.Click += new System.EventHandler(this.buttonShowAllText_Click);
            // 
            // buttonShowOcr
            // 
            this.buttonShowOcr.Location = new System.Drawing.Point(162, 177);
            this.buttonShowOcr.Name = "buttonShowOcr";
            this.buttonShowOcr.Size = new System.Drawing.Size(117, 23);
            this.buttonShowOcr.TabIndex = 44;
            this.buttonShowOcr.Text = "Show Region Text";
            this.buttonShowOcr.UseVisualStyleBackColor = true;
            this.buttonShowOcr.Click += new System.EventHandler(this.buttonShowOcr_Click);
            // 
            // comboLanguages
            // 
            this.comboLanguages.AllowDrop = true;
            this.comboLanguages.FormattingEnabled = true;
            this.comboLanguages.Location = new System.Drawing.Point(339, 146);
            this.comboLanguages.Name = "comboLanguages";
            this.comboLanguages.Size = new System.Drawing.Size(121, 21);
            this.comboLanguages.TabIndex = 42;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(466, 149);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(55, 13);
            this.label4.TabIndex = 41;
            this.label4.Text = "Language";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(285, 150);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(32, 13);
            this.label3.TabIndex = 40;
            this.label3.Text = "Page";
            // 
            // comboBoxPage
            // 
            this.comboBoxPage.FormattingEnabled = true;
            this.comboBoxPage.Location = new System.Drawing.Point(214, 146);
            this.comboBoxPage.Name = "comboBoxPage";
            this.comboBoxPage.Size = new System.Drawing.Size(65, 21);
            this.comboBoxPage.TabIndex = 39;
            // 
            // comboBoxDespeckle
            // 
            this.comboBoxDespeckle.AllowDrop = true;
            this.comboBoxDespeckle.FormattingEnabled = true;
            this.comboBoxDespeckle.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9"});
            this.comboBoxDespeckle.Location = new System.Drawing.Point(78, 146);
            this.comboBoxDespeckle.Name = "comboBoxDespeckle";
            this.comboBoxDespeckle.Size = new System.Drawing.Size(42, 21);
            this.comboBoxDespeckle.TabIndex = 38;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(126, 149);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 13);
            this.label5.TabIndex = 37;
            this.label5.Text = "Despeckle";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 13);
            this.label2.TabIndex = 36;
            this.label2.Text = "Pre-processing";
            // 
            // checkBoxNoPictures
            // 
            this.checkBoxNoPictures.AutoSize = true;
            this.checkBoxNoPictures.Location = new System.Drawing.Point(96, 118);
            this.checkBoxNoPictures.Name = "checkBoxNoPictures";
            this.checkBoxNoPictures.Size = new System.Drawing.Size(81, 17);
            this.checkBoxNoPictures.TabIndex = 33;
            this.checkBoxNoPictures.Text = "No Pictures";
            this.checkBoxNoPictures.UseVisualStyleBackColor = true;
            // 
            // checkBoxTables
            // 
            this.checkBoxTables.AutoSize = true;
            this.checkBoxTables.Location = new System.Drawing.Point(96, 95);
            this.checkBoxTables.Name = "checkBoxTables";
            this.checkBoxTables.Size = new System.Drawing.Size(58, 17);
            this.checkBoxTables.TabIndex = 34;
            this.checkBoxTables.Text = "Tables";
            this.checkBoxTables.UseVisualStyleBackColor = true;
            // 
            // checkBoxDeskew
            // 
            this.checkBoxDeskew.AutoSize = true;
            this.checkBoxDeskew.Location = new System.Drawing.Point(96, 72);
            this.checkBoxDeskew.Name = "checkBoxDeskew";
            this.checkBoxDeskew.Size = new System.Drawing.Size(65, 17);
            this.checkBoxDeskew.TabIndex = 35;
            this.checkBoxDeskew.Text = "Deskew";
            this.checkBoxDeskew.UseVisualStyleBackColor = true;
            // 
            // checkBoxAutorotate
            // 
            this.checkBoxAutorotate.AutoSize = true;
            this.checkBoxAutorotate.Location = new System.Drawing.Point(96, 49);
            this.checkBoxAutorotate.Name = "checkBoxAutorotate";
            this.checkBoxAutorotate.Size = new System.Drawing.Size(75, 17);
            this.checkBoxAutorotate.TabIndex = 32;
            this.checkBoxAutorotate.Text = "Autorotate";
            this.checkBoxAutorotate.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 13);
            this.label1.TabIndex = 31;
            this.label1.Text = "Source";
            // 
            // buttonSource
            // 
            this.buttonSource.Location = new System.Drawing.Point(612, 16);
            this.buttonSource.Name = "buttonSource";
            this.buttonSource.Size = new System.Drawing.Size(75, 23);
            this.buttonSource.TabIndex = 30;
            this.buttonSource.Text = "Source";
            this.buttonSource.UseVisualStyleBackColor = true;
            this.buttonSource.Click += new System.EventHandler(this.buttonSource_Click);
            // 
            // textBoxSource
            // 
            this.textBoxSource.Location = new System.Drawing.Point(83, 16);
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.Size = new System.Drawing.Size(523, 20);
            this.textBoxSource.TabIndex = 29;
            // 
            // buttonOcr
            // 
            this.buttonOcr.Location = new System.Drawing.Point(81, 177);
            this.buttonOcr.Name = "buttonOcr";
            this.buttonOcr.Size = new System.Drawing.Size(75, 23);
            this.buttonOcr.TabIndex = 28;
            this.buttonOcr.Text = "Run OCR";
            this.buttonOcr.UseVisualStyleBackColor = true;
            this.buttonOcr.Click += new System.EventHandler(this.buttonOcr_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(698, 716);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.panelPageImage);
            this.Controls.Add(this.buttonShowAllText);
            this.Controls.Add(this.buttonShowOcr);
            this.Controls.Add(this.comboLanguages);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBoxPage);
            this.Controls.Add(this.comboBoxDespeckle);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBoxNoPictures);
            this.Controls.Add(this.checkBoxTables);
            this.Controls.Add(this.checkBoxDeskew);
            this.Controls.Add(this.checkBoxAutorotate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonSource);
            this.Controls.Add(this.textBoxSource);
            this.Controls.Add(this.buttonOcr);
            this.Name = "Form1";
            this.Text = "Form1";
            this.panelPageImage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panelPageImage;
        private System.Windows.Forms.PictureBox pictureBoxPage;
        private System.Windows.Forms.Button buttonShowAllText;
        private System.Windows.Forms.Button buttonShowOcr;
        private System.Windows.Forms.ComboBox comboLanguages;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxPage;
        private System.Windows.Forms.ComboBox comboBoxDespeckle;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxNoPictures;
        private System.Windows.Forms.CheckBox checkBoxTables;
        private System.Windows.Forms.CheckBox checkBoxDeskew;
        private System.Windows.Forms.CheckBox checkBoxAutorotate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonSource;
        private System.Windows.Forms.TextBox textBoxSource;
        private System.Windows.Forms.Button buttonOcr;
    }
}
