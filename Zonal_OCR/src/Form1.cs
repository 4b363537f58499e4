/*
 * Loads a multipage TIFF, runs OCR on one chosen page in a background worker, shows that page's
 * image, and lets the user drag a rectangle over it to collect only the words inside. The Source
 * button reads the file and fills the page list. Run OCR copies the control settings into the
 * shared Ocr and PreProcessor objects, disables the inputs and starts the worker. The completion
 * handler re-enables the inputs and loads the page image. The mouse handlers keep _region in
 * picture-box pixels, and the two text buttons read the selected page's words, filter them against
 * _region or keep them all, and show the result in Form2.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Api;
using System.IO;


namespace Zonal_OCR
{
    public class Form1 : Form
    {
        private Button buttonOcr;
        private TextBox textBoxSource;
        private Button buttonSource;
        private Label label1;
        private CheckBox checkBoxAutorotate;
        private CheckBox checkBoxDeskew;
        private CheckBox checkBoxTables;
        private CheckBox checkBoxNoPictures;
        private Label label2;
        private ComboBox comboBoxDespeckle;
        private Label label5;
        private ComboBox comboBoxPage;
        private Label label3;
        private ComboBox comboLanguages;
        private Label label4;
        private Button buttonShowOcr;
        private Panel panelPageImage;
        private PictureBox pictureBoxPage;
        private Label label6;
        private Button buttonShowAllText;
        private IContainer components = null;

        /// <summary>
        /// Shared by the UI thread and the worker for every run, and disposed when the form closes.
        /// </summary>
        Ocr _ocr = new Ocr();
        PreProcessor _preProcessor = new PreProcessor();
        string _pageNumber;
        /// <summary>
        /// Drag rectangle in picture-box coordinates, kept with non-negative width and height; it
        /// is painted in red and used as the word filter.
        /// </summary>
        Rectangle _region = new Rectangle();
        /// <summary>
        /// Point where the left button went down; GetRegion measures the drag from here.
        /// </summary>
        Point _regionOrigin;
        /// <summary>
        /// Holds the last page number reported by the Ocr object's PageCompleted callback.
        /// </summary>
        int _pageCompleted;
        BackgroundWorker _ocrProcessingBackgroundWorker;

        /// <summary>
        /// InitializeComponent must run first, because the combo boxes filled below are created
        /// there.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            GetLanguageNames();
            comboBoxDespeckle.SelectedIndex = 0;
            // A relative ResourceFolder setting is resolved against the executable's folder;
            // Path.Combine returns an already rooted setting as it is.
            _ocr.ResourceFolder = Path.GetFullPath(Path.Combine(Application.StartupPath, System.Configuration.ConfigurationManager.AppSettings["ResourceFolder"]));
        }

        /// <summary>
        /// Items are added in enum order with underscores shown as spaces, so "A_B" appears as "A
        /// B"; GetLanguageValueFromSelectedIndex depends on this order to map an index back to a
        /// value.
        /// </summary>
        private void GetLanguageNames()
        {
            foreach (string languageName in Enum.GetNames(typeof(SupportedLanguages)))
            {
                comboLanguages.Items.Add(languageName.Replace('_', ' '));
            }

            comboLanguages.SelectedIndex = 0;
        }

        /// <summary>
        /// The dialog result is ignored; on cancel FileName stays empty, File.Exists is false, and
        /// the current file and page list are left unchanged.
        /// </summary>
        private void buttonSource_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "TIFF|*.tif";
            openFileDialog.ShowDialog();

            if (File.Exists(openFileDialog.FileName))
            {
                textBoxSource.Text = openFileDialog.FileName;

                _ocr.ReadTIFFSource(openFileDialog.FileName);
                comboBoxPage.Items.Clear();

                // The pages are numbered 1..NumberPages. A file with zero pages leaves the list
                // empty with nothing selected.
                for (int pageNumber = 1; pageNumber <= _ocr.NumberPages; pageNumber++)
                {
                    comboBoxPage.Items.Add(pageNumber);
                    comboBoxPage.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// The page combo and the two show-text buttons are not toggled, so they stay usable while
        /// OCR runs.
        /// </summary>
        private void EnableUI(bool enable)
        {
            textBoxSource.Enabled = enable;
            buttonOcr.Enabled = enable;
            buttonSource.Enabled = enable;
            comboLanguages.Enabled = enable;

            comboBoxDespeckle.Enabled = enable;
            checkBoxTables.Enabled = enable;
            checkBoxNoPictures.Enabled = enable;
            checkBoxDeskew.Enabled = enable;
            checkBoxAutorotate.Enabled = enable;
        }

        /// <summary>
        /// Maps by position: combo index 2 gives the third value from Enum.GetValues, matching the
        /// third name added by GetLanguageNames.
        /// </summary>
        private SupportedLanguages GetLanguageValueFromSelectedIndex()
        {
            Array languageValues = Enum.GetValues(typeof(SupportedLanguages));
            SupportedLanguages language = (SupportedLanguages)languageValues.GetValue(comboLanguages.SelectedIndex);

            return language;
        }

        /// <summary>
        /// Stores the reported page and asks the worker to raise ProgressChanged; the value passed
        /// as the percentage is always 0.
        /// </summary>
        private void OcrPageCompleted(int pageNumber, bool textAvailable, bool imageAvailable, bool blankPage)
        {
            _pageCompleted = pageNumber;
            _ocrProcessingBackgroundWorker.ReportProgress(0);
        }

        /// <summary>
        /// A new worker is created for each run, and its handlers are attached before
        /// RunWorkerAsync starts it.
        /// </summary>
        private void RunOcrOnBackgroundWorker()
        {
            _ocrProcessingBackgroundWorker = new BackgroundWorker();
            _ocrProcessingBackgroundWorker.DoWork += DoWork;
            _ocrProcessingBackgroundWorker.RunWorkerCompleted += OnOcrCompleted;
            _ocrProcessingBackgroundWorker.WorkerReportsProgress = true;
            _ocrProcessingBackgroundWorker.ProgressChanged += OnOcrProgressChanged;
            _ocrProcessingBackgroundWorker.WorkerSupportsCancellation = true;
            _ocrProcessingBackgroundWorker.RunWorkerAsync();
        }
        
        private void ConfigureOcrProcessor()
        {
            _ocr.Language = GetLanguageValueFromSelectedIndex();

            _preProcessor.Autorotate = checkBoxAutorotate.Checked;
            _preProcessor.Deskew = checkBoxDeskew.Checked;
            // The despeckle items are "0" to "9" in order, so the selected index equals the
            // displayed level.
            _preProcessor.Despeckle = comboBoxDespeckle.SelectedIndex;
            _preProcessor.NoPictures = checkBoxNoPictures.Checked;
            _preProcessor.Tables = checkBoxTables.Checked;
        }

        /// <summary>
        /// The UI is re-enabled before the error check so that a failed run also restores the
        /// controls; on error no image is loaded.
        /// </summary>
        private void OnOcrCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            EnableUI(true);
            if (runWorkerCompletedEventArgs.Error != null)
            {
                MessageBox.Show(runWorkerCompletedEventArgs.Error.Message);
                return;
            }
            DisplayImage();
            if (pictureBoxPage.Image != null)
            {
                SizeControlToFitImage();
            }
        }

        private void DisplayImage()
        {
            // StartPage equals EndPage, so this is the page that was just recognized.
            pictureBoxPage.Image = _ocr.GetPageImage(_ocr.StartPage);
            pictureBoxPage.Invalidate();
        }

        private void OnOcrProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            
        }

        private void DoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Removing the handler before adding it keeps repeated runs on the shared _ocr from
            // attaching OcrPageCompleted more than once.
            _ocr.PageCompleted -= OcrPageCompleted;
            _ocr.PageCompleted += OcrPageCompleted;
            _ocr.Recognize(_preProcessor);
        }

        private void buttonOcr_Click(object sender, EventArgs e)
        {
            // Start and end page are the same, so only the selected page is recognized. With no
            // page selected, Convert.ToInt32(null) yields 0.
            _ocr.StartPage = Convert.ToInt32(comboBoxPage.SelectedItem);
            _ocr.EndPage = Convert.ToInt32(comboBoxPage.SelectedItem);
            _ocr.EnablePdfOutput = true;
            _ocr.EnableTextOutput = false;

            ConfigureOcrProcessor();

            // The settings are applied even when the path is invalid, but recognition starts only
            // for an existing file.
            if (File.Exists(textBoxSource.Text))
            {
                if (pictureBoxPage.Image != null)
                {
                    // The previous page bitmap is released before a new run, so a stale image is
                    // not shown while the worker is busy.
                    pictureBoxPage.Image.Dispose();
                    pictureBoxPage.Image = null;
                }

                EnableUI(false);
                RunOcrOnBackgroundWorker();
            }
        }

        /// <summary>
        /// The picture box takes the image's own pixel size, and the auto-scrolling panel scrolls
        /// large pages; this keeps mouse coordinates in image pixels.
        /// </summary>
        private void SizeControlToFitImage()
        {
            pictureBoxPage.Width = pictureBoxPage.Image.Width;
            pictureBoxPage.Height = pictureBoxPage.Image.Height;
        }

        /// <summary>
        /// A left press clears the old rectangle to zero size at the press point and records the
        /// origin for the drag.
        /// </summary>
        private void pictureBoxPage_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                pictureBoxPage.Invalidate();
                _regionOrigin = e.Location;
                _region.X = e.X;
                _region.Y = e.Y;
                _region.Width = 0;
                _region.Height = 0;
            }
        }

        private void pictureBoxPage_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                GetRegion(e);
            }
        }

        /// <summary>
        /// Builds the rectangle in any drag direction. With the origin at (100,50) and the cursor
        /// at (40,80), X is 40, Width is 60, Y is 50 and Height is 30.
        /// </summary>
        private void GetRegion(MouseEventArgs e)
        {
            if (e.X < _regionOrigin.X)
            {
                _region.Width = _regionOrigin.X - e.X;
                _region.X = e.X;
            }
            else
            {
                _region.Width = e.X - _regionOrigin.X;
                _region.X = _regionOrigin.X;
            }

            if (e.Y < _regionOrigin.Y)
            {
                _region.Height = _regionOrigin.Y - e.Y;
                _region.Y = e.Y;
            }
            else
            {
                _region.Height = e.Y - _regionOrigin.Y;
                _region.Y = _regionOrigin.Y;
            }

            pictureBoxPage.Invalidate();
        }

        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            
        }

        private void pictureBoxPage_Paint(object sender, PaintEventArgs e)
        {
            // Draws over the image with a 5-pixel red pen on every repaint of the picture box.
            using (Pen pen = new Pen(Color.Red, 5))
            {
                e.Graphics.DrawRectangle(pen, _region);
            }
        }

        private void pictureBoxPage_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                GetRegion(e);
                pictureBoxPage.Invalidate();
            }
        }

        /// <summary>
        /// The panel in the dialog is sized to the label holding the text, and the dialog is
        /// disposed after it closes.
        /// </summary>
        private void buttonShowOcr_Click(object sender, EventArgs e)
        {
            Form2 form2 = new Form2();

            form2.labelOcrText.Text = GetRegionalText();
            form2.panel1.Width = form2.labelOcrText.Width;
            form2.panel1.Height = form2.labelOcrText.Height;
            form2.ShowDialog();
            form2.Dispose();
        }

        private void buttonShowAllText_Click(object sender, EventArgs e)
        {
            Form2 form2 = new Form2();

            form2.labelOcrText.Text = GetAllText();

            form2.ShowDialog();
            form2.Dispose();
        }

        /// <summary>
        /// Reads words for the page selected now, which may differ from the page last recognized.
        /// </summary>
        private string GetRegionalText()
        {
            string text = string.Empty;
            Words words = _ocr.ReadPageWords(Convert.ToInt32(comboBoxPage.SelectedItem));

            int xLeft = _region.Left;
            int yTop = _region.Top;

            foreach (WordData word in words)
            {
                // Keeps only words whose whole box lies inside _region; a word's top is taken as
                // Bottom minus height.
                if (word.Left() >= _region.Left && word.Bottom() <= _region.Top + _region.Height &&
                    word.Left() + word.GetWidth() <= _region.Left + _region.Width && word.Bottom() - word.GetHeight() >= _region.Top)
                {
                    // Starts a new line when a word begins left of the previous word's right edge
                    // and sits lower. For example, after a word ending at x 300 with bottom 120, a
                    // word at left 50 with bottom 160 goes on a new line.
                    if (word.Left() < xLeft && word.Bottom() > yTop)
                        text = text + "\n" + word.GetWord() + ' ';
                    else
                        text = text + word.GetWord() + ' ';

                    yTop = word.Bottom();
                    xLeft = word.Left() + word.GetWidth();
                    
                }
            }

            return text;
        }

        /// <summary>
        /// Same line-break rule as GetRegionalText, but with no filter. The seeds of 0 mean that a
        /// first word with a non-negative left edge gets no leading newline.
        /// </summary>
        private string GetAllText()
        {
            string text = string.Empty;
            Words words = _ocr.ReadPageWords(Convert.ToInt32(comboBoxPage.SelectedItem));

            int xLeft = 0;
            int yTop = 0;

            foreach (WordData word in words)
            {
                if (word.Left() < xLeft && word.Bottom() > yTop)
                    text = text + "\n" + word.GetWord() + ' ';
                else
                    text = text + word.GetWord() + ' ';

                yTop = word.Bottom();
                xLeft = word.Left() + word.GetWidth();
            }

            return text;
        }

        /// <summary>
        /// Releases the OCR engine when the window closes; the designer components are released
        /// separately in Dispose.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            _ocr.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: it builds the controls, puts the picture box inside the auto-scrolling
        /// panel, wires the mouse, paint, click and closing handlers, and loads label6's text from
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.buttonOcr = new Button();
            this.textBoxSource = new TextBox();
            this.buttonSource = new Button();
            this.label1 = new Label();
            this.checkBoxAutorotate = new CheckBox();
            this.checkBoxDeskew = new CheckBox();
            this.checkBoxTables = new CheckBox();
            this.checkBoxNoPictures = new CheckBox();
            this.label2 = new Label();
            this.comboBoxDespeckle = new ComboBox();
            this.label5 = new Label();
            this.comboBoxPage = new ComboBox();
            this.label3 = new Label();
            this.comboLanguages = new ComboBox();
            this.label4 = new Label();
            this.buttonShowOcr = new Button();
            this.panelPageImage = new Panel();
            this.pictureBoxPage = new PictureBox();
            this.label6 = new Label();
            this.buttonShowAllText = new Button();
            this.panelPageImage.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxPage)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOcr
            // 
            this.buttonOcr.Location = new Point(83, 173);
            this.buttonOcr.Name = "buttonOcr";
            this.buttonOcr.Size = new Size(75, 23);
            this.buttonOcr.TabIndex = 1;
            this.buttonOcr.Text = "Run OCR";
            this.buttonOcr.UseVisualStyleBackColor = true;
            this.buttonOcr.Click += new EventHandler(this.buttonOcr_Click);
            // 
            // textBoxSource
            // 
            this.textBoxSource.Location = new Point(85, 12);
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.Size = new Size(523, 20);
            this.textBoxSource.TabIndex = 3;
            // 
            // buttonSource
            // 
            this.buttonSource.Location = new Point(614, 12);
            this.buttonSource.Name = "buttonSource";
            this.buttonSource.Size = new Size(75, 23);
            this.buttonSource.TabIndex = 4;
            this.buttonSource.Text = "Source";
            this.buttonSource.UseVisualStyleBackColor = true;
            this.buttonSource.Click += new EventHandler(this.buttonSource_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(41, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Source";
            // 
            // checkBoxAutorotate
            // 
            this.checkBoxAutorotate.AutoSize = true;
            this.checkBoxAutorotate.Location = new Point(98, 45);
            this.checkBoxAutorotate.Name = "checkBoxAutorotate";
            this.checkBoxAutorotate.Size = new Size(75, 17);
            this.checkBoxAutorotate.TabIndex = 6;
            this.checkBoxAutorotate.Text = "Autorotate";
            this.checkBoxAutorotate.UseVisualStyleBackColor = true;
            // 
            // checkBoxDeskew
            // 
            this.checkBoxDeskew.AutoSize = true;
            this.checkBoxDeskew.Location = new Point(98, 68);
            this.checkBoxDeskew.Name = "checkBoxDeskew";
            this.checkBoxDeskew.Size = new Size(65, 17);
            this.checkBoxDeskew.TabIndex = 7;
            this.checkBoxDeskew.Text = "Deskew";
            this.checkBoxDeskew.UseVisualStyleBackColor = true;
            // 
            // checkBoxTables
            // 
            this.checkBoxTables.AutoSize = true;
            this.checkBoxTables.Location = new Point(98, 91);
            this.checkBoxTables.Name = "checkBoxTables";
            this.checkBoxTables.Size = new Size(58, 17);
            this.checkBoxTables.TabIndex = 7;
            this.checkBoxTables.Text = "Tables";
            this.checkBoxTables.UseVisualStyleBackColor = true;
            // 
            // checkBoxNoPictures
            // 
            this.checkBoxNoPictures.AutoSize = true;
            this.checkBoxNoPictures.Location = new Point(98, 114);
            this.checkBoxNoPictures.Name = "checkBoxNoPictures";
            this.checkBoxNoPictures.Size = new Size(81, 17);
            this.checkBoxNoPictures.TabIndex = 7;
            this.checkBoxNoPictures.Text = "No Pictures";
            this.checkBoxNoPictures.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(15, 45);
            this.label2.Name = "label2";
            this.label2.Size = new Size(77, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Pre-processing";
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
            this.comboBoxDespeckle.Location = new Point(80, 142);
            this.comboBoxDespeckle.Name = "comboBoxDespeckle";
            this.comboBoxDespeckle.Size = new Size(42, 21);
            this.comboBoxDespeckle.TabIndex = 20;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(128, 145);
            this.label5.Name = "label5";
            this.label5.Size = new Size(58, 13);
            this.label5.TabIndex = 19;
            this.label5.Text = "Despeckle";
            // 
            // comboBoxPage
            // 
            this.comboBoxPage.FormattingEnabled = true;
            this.comboBoxPage.Location = new Point(216, 142);
            this.comboBoxPage.Name = "comboBoxPage";
            this.comboBoxPage.Size = new Size(65, 21);
            this.comboBoxPage.TabIndex = 21;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(287, 146);
            this.label3.Name = "label3";
            this.label3.Size = new Size(32, 13);
            this.label3.TabIndex = 22;
            this.label3.Text = "Page";
            // 
            // comboLanguages
            // 
            this.comboLanguages.AllowDrop = true;
            this.comboLanguages.FormattingEnabled = true;
            this.comboLanguages.Location = new Point(341, 142);
            this.comboLanguages.Name = "comboLanguages";
            this.comboLanguages.Size = new Size(121, 21);
            this.comboLanguages.TabIndex = 24;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(468, 145);
            this.label4.Name = "label4";
            this.label4.Size = new Size(55, 13);
            this.label4.TabIndex = 23;
            this.label4.Text = "Language";
            // 
            // buttonShowOcr
            // 
            this.buttonShowOcr.Location = new Point(164, 173);
            this.buttonShowOcr.Name = "buttonShowOcr";
            this.buttonShowOcr.Size = new Size(117, 23);
            this.buttonShowOcr.TabIndex = 25;
            this.buttonShowOcr.Text = "Show Region Text";
            this.buttonShowOcr.UseVisualStyleBackColor = true;
            this.buttonShowOcr.Click += new EventHandler(this.buttonShowOcr_Click);
            // 
            // panelPageImage
            // 
            this.panelPageImage.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.panelPageImage.AutoScroll = true;
            this.panelPageImage.Controls.Add(this.pictureBoxPage);
            this.panelPageImage.Location = new Point(12, 202);
            this.panelPageImage.Name = "panelPageImage";
            this.panelPageImage.Size = new Size(677, 494);
            this.panelPageImage.TabIndex = 26;
            // 
            // pictureBoxPage
            // 
            this.pictureBoxPage.Location = new Point(0, 0);
            this.pictureBoxPage.Name = "pictureBoxPage";
            this.pictureBoxPage.Size = new Size(612, 454);
            this.pictureBoxPage.TabIndex = 0;
            this.pictureBoxPage.TabStop = false;
            this.pictureBoxPage.MouseMove += new MouseEventHandler(this.pictureBoxPage_MouseMove);
            this.pictureBoxPage.MouseDown += new MouseEventHandler(this.pictureBoxPage_MouseDown);
            this.pictureBoxPage.Paint += new PaintEventHandler(this.pictureBoxPage_Paint);
            this.pictureBoxPage.MouseUp += new MouseEventHandler(this.pictureBoxPage_MouseUp);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(180, 43);
            this.label6.Name = "label6";
            this.label6.Size = new Size(510, 91);
            this.label6.TabIndex = 27;
            this.label6.Text = resources.GetString("label6.Text");
            // 
            // buttonShowAllText
            // 
            this.buttonShowAllText.Location = new Point(290, 173);
            this.buttonShowAllText.Name = "buttonShowAllText";
            this.buttonShowAllText.Size = new Size(105, 23);
            this.buttonShowAllText.TabIndex = 25;
            this.buttonShowAllText.Text = "Show All Text";
            this.buttonShowAllText.UseVisualStyleBackColor = true;
            this.buttonShowAllText.Click += new EventHandler(this.buttonShowAllText_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(701, 708);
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
            this.MinimumSize = new Size(717, 744);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Paint += new PaintEventHandler(this.Form1_Paint);
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.panelPageImage.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBoxPage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
