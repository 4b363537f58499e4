/*
 * Loads a PDF or TIFF, runs OCR with the chosen options on one selected page in a background
 * worker, then shows that page so the user can drag out a rectangle and read the text inside it.
 * buttonSource_Click loads the source and fills the page list. buttonOcr_Click copies the UI
 * settings into _ocr and _preProcessor, locks the UI and starts the worker. OcrPageCompleted
 * records whether text and an image came back, and OnOcrCompleted reads those flags to show the
 * image and enable the text buttons. The mouse handlers keep _region up to date; it is painted
 * over the image and passed to ReadPageString.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Welsavex.OCR.Api;

namespace ZonalOCR {
    public partial class Form1 : Form {
        /// <summary>
        /// Created once in the constructor and reused for every run and text read; its
        /// PageCompleted event is wired to OcrPageCompleted.
        /// </summary>
        private Ocr _ocr;
        private PreProcessor _preProcessor;
        private BackgroundWorker _ocrProcessingBackgroundWorker;
        private int _pageCompleted;
        /// <summary>
        /// Selection rectangle in picture box client coordinates, always with non-negative width
        /// and height; GetRegion keeps that invariant.
        /// </summary>
        private Rectangle _region;
        /// <summary>
        /// Fixed corner of the drag, set on left mouse down; the opposite corner follows the mouse.
        /// </summary>
        private Point _regionOrigin;
        /// <summary>
        /// Both flags start false so the show-text buttons stay disabled until a run reports
        /// available text.
        /// </summary>
        bool _textAvailable = false;
        bool _imageAvailable = false;
        
        public Form1() {
            this.Load += Form1_Load;
            _ocr = new Ocr();
            _ocr.PageCompleted += OcrPageCompleted;
            _preProcessor = new PreProcessor();
            _region = new Rectangle();

            InitializeComponent();
        }

        /// <summary>
        /// The dialog result isn't checked; File.Exists on the chosen name decides whether anything
        /// is loaded.
        /// </summary>
        private void buttonSource_Click(object sender, EventArgs e) {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "PDT|*.pdf|TIFF|*.tif";
            openFileDialog.ShowDialog();
            if (File.Exists(openFileDialog.FileName)) {
                textBoxSource.Text = openFileDialog.FileName;
                // The extension is lowercased, so ".PDF" also takes the PDF path; every other
                // existing file is read as TIFF.
                if (Path.GetExtension(openFileDialog.FileName).ToLower() == ".pdf")
                    _ocr.ReadPDFSource(openFileDialog.FileName);
                else {
                    _ocr.ReadTIFFSource(openFileDialog.FileName);
                }
                comboBoxPage.Items.Clear();

                // Items are 1-based page numbers stored as ints, which later handlers turn back
                // into numbers with Convert.ToInt32(SelectedItem).
                for (int j = 1; j <= _ocr.NumberPages; j++) {
                    comboBoxPage.Items.Add(j);
                    comboBoxPage.SelectedIndex = 0;
                }
            }
        }

        private void Form1_Load(object sender, EventArgs e) {
            GetLanguageNames();
            comboBoxDespeckle.SelectedIndex = 0;
            _ocr.License = ""; //Insert your Welsavex OCR For .NET license here
            // The ResourceFolder setting of ZonalOCR.exe.config is relative to the executable's folder.
            string  resourceFolder = System.IO.Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["ResourceFolder"]));
            _ocr.ResourceFolder = resourceFolder;            
            // Appends the resource folder to this process's PATH, which Windows searches when
            // loading DLLs.
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + resourceFolder);
            buttonShowAllText.Enabled = _textAvailable;
            buttonShowOcr.Enabled = _textAvailable;            
        }

        /// <summary>
        /// Combo entries follow Enum.GetNames order; GetLanguageValueFromSelectedIndex relies on
        /// Enum.GetValues giving the same order. Underscores are replaced only for display.
        /// </summary>
        private void GetLanguageNames() {
            string[] names = Enum.GetNames(typeof(Welsavex.OCR.Api.SupportedLanguages));
            for(int i = 0; i < names.Length; i++) {
                string name = names[i];
                comboLanguages.Items.Add(name.Replace("_", " "));
            }
            
            comboLanguages.SelectedIndex = 0;
        }

        private void buttonOcr_Click(object sender, EventArgs e) {
            // StartPage equals EndPage, so each run recognises only the selected page.
            _ocr.StartPage = Convert.ToInt32(comboBoxPage.SelectedItem);
            _ocr.EndPage = Convert.ToInt32(comboBoxPage.SelectedItem);
            _ocr.EnablePdfOutput = true;
            _ocr.EnableTextOutput = false;
            ConfigureOcrProcessor();
            if (File.Exists(textBoxSource.Text)) {
                // The previous page image is disposed before the run; DisplayImage assigns the new
                // one afterwards.
                if (pictureBoxPage.Image != null) {
                    pictureBoxPage.Image.Dispose();
                    pictureBoxPage.Image = null;
                }
                EnableUI(false);
                RunOcrOnBackgroundWorker();
            }
        }

        /// <summary>
        /// The show-text buttons are disabled whatever enable is; OnOcrCompleted enables them again
        /// from _textAvailable after calling this.
        /// </summary>
        private void EnableUI(bool enable) {
            textBoxSource.Enabled = enable;
            buttonOcr.Enabled = enable;
            buttonSource.Enabled = enable;
            comboLanguages.Enabled = enable;
            comboBoxDespeckle.Enabled = enable;
            checkBoxTables.Enabled = enable;
            checkBoxNoPictures.Enabled = enable;
            checkBoxDeskew.Enabled = enable;
            checkBoxAutorotate.Enabled = enable;
            buttonShowAllText.Enabled = false;
            buttonShowOcr.Enabled = false;
        }

        private void ConfigureOcrProcessor() {
            _ocr.Language = GetLanguageValueFromSelectedIndex();
            _preProcessor.Autorotate = checkBoxAutorotate.Checked;
            _preProcessor.Deskew = checkBoxDeskew.Checked;
            _preProcessor.Despeckle = comboBoxDespeckle.SelectedIndex;
            _preProcessor.NoPictures = checkBoxNoPictures.Checked;
            _preProcessor.Tables = checkBoxTables.Checked;
        }

        private SupportedLanguages GetLanguageValueFromSelectedIndex() {
            var enumValues = Enum.GetValues(typeof(SupportedLanguages));
            // The selected combo index picks the enum value at that position, which is converted
            // to int and cast back.
            return (SupportedLanguages)Convert.ToInt32(enumValues.GetValue(comboLanguages.SelectedIndex));
        }

        /// <summary>
        /// A new worker is made for each run. It is stored in the field before RunWorkerAsync
        /// because OcrPageCompleted reports progress through it.
        /// </summary>
        private void RunOcrOnBackgroundWorker() {
            _ocrProcessingBackgroundWorker = new BackgroundWorker();
            _ocrProcessingBackgroundWorker.DoWork += DoWork;
            _ocrProcessingBackgroundWorker.RunWorkerCompleted += OnOcrCompleted;
            _ocrProcessingBackgroundWorker.ProgressChanged += OnOcrProgressChanged;
            _ocrProcessingBackgroundWorker.WorkerReportsProgress = true;
            _ocrProcessingBackgroundWorker.WorkerSupportsCancellation = true;
            _ocrProcessingBackgroundWorker.RunWorkerAsync();
        }
        private void OnOcrProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs) {
        }

        /// <summary>
        /// If recognition threw, the message is shown and the method returns early, so the
        /// show-text buttons stay disabled from EnableUI.
        /// </summary>
        private void OnOcrCompleted(object sender,
                                   RunWorkerCompletedEventArgs runWorkerCompletedEventArgs) {
            EnableUI(true);
            if (runWorkerCompletedEventArgs.Error != null) {
                MessageBox.Show(runWorkerCompletedEventArgs.Error.Message);
                return;
            }
            if (_imageAvailable) {
                DisplayImage();
                SizeControlToFitImage();
            }
            buttonShowAllText.Enabled = _textAvailable;
            buttonShowOcr.Enabled = _textAvailable;
        }

        /// <summary>
        /// The picture box is sized to the image so the auto-scrolling panel can scroll across it.
        /// The image is drawn unscaled at the top-left, so region coordinates equal image pixels.
        /// </summary>
        private void SizeControlToFitImage() {
            pictureBoxPage.Width = pictureBoxPage.Image.Width;
            pictureBoxPage.Height = pictureBoxPage.Image.Height;
        }

        private void DisplayImage() {
            // Shows the page that was just recognised (StartPage), not whatever page the combo box
            // shows now.
            pictureBoxPage.Image = _ocr.GetPageImage(_ocr.StartPage);
            pictureBoxPage.Invalidate();
        }

        /// <summary>
        /// Runs on the worker thread; an exception here reaches OnOcrCompleted through Error.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs doWorkEventArgs) {
            _ocr.Recognize(_preProcessor);
        }

        /// <summary>
        /// Called by _ocr for each finished page. The flags are overwritten each time, so after a
        /// one-page run they describe that page.
        /// </summary>
        private void OcrPageCompleted(int pageNumber, bool textAvailable, bool imageAvailable, bool blankPage) {
            _pageCompleted = pageNumber;
            _ocrProcessingBackgroundWorker.ReportProgress(0);
            _textAvailable = textAvailable;
            _imageAvailable = imageAvailable;
        }

        private void pictureBoxPage_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left)
                GetRegion(e);
        }

        /// <summary>
        /// Uses the smaller coordinate as the corner and the difference as the size. Example:
        /// origin (100,80) and mouse (40,120) give X=40, Width=60, Y=80, Height=40.
        /// </summary>
        private void GetRegion(MouseEventArgs e) {
            if (e.X < _regionOrigin.X) {
                _region.Width = _regionOrigin.X - e.X;
                _region.X = e.X;
            }
            else {
                _region.Width = e.X - _regionOrigin.X;
                _region.X = _regionOrigin.X;
            }
            if (e.Y < _regionOrigin.Y) {
                _region.Height = _regionOrigin.Y - e.Y;
                _region.Y = e.Y;
            }
            else {
                _region.Height = e.Y - _regionOrigin.Y;
                _region.Y = _regionOrigin.Y;
            }

            pictureBoxPage.Invalidate();
        }

        private void buttonShowOcr_Click(object sender, EventArgs e) {            
            // The modal Form2 shows the text with its panel sized to the label, and it is disposed
            // once closed.
            var showText = new Form2();
            showText.labelOcrText.Text = GetRegionalText();
            showText.panel1.Width = showText.labelOcrText.Width;
            showText.panel1.Height = showText.labelOcrText.Height;
            showText.ShowDialog();
            showText.Dispose();
        }

        private void buttonShowAllText_Click(object sender, EventArgs e) {
            var showText = new Form2();
            showText.labelOcrText.Text = GetAllText();
            showText.panel1.Width = showText.labelOcrText.Width;
            showText.panel1.Height = showText.labelOcrText.Height;
            showText.ShowDialog();
            showText.Dispose();

        }

        /// <summary>
        /// Reads from the page selected in the combo box when the button is clicked, limited to
        /// _region.
        /// </summary>
        private string GetRegionalText() {
            return _ocr.ReadPageString(Convert.ToInt32(comboBoxPage.SelectedItem), _region);
        }

        private string GetAllText() {
            return _ocr.ReadPageString(Convert.ToInt32(comboBoxPage.SelectedItem));
        }

        private void pictureBoxPage_Paint(object sender, PaintEventArgs e) {
            // Draws the current selection as a red rectangle 5 pixels wide over the image on every
            // repaint.
            using (var pen = new Pen(Color.Red, 5))
                e.Graphics.DrawRectangle(pen, _region);
        }

        /// <summary>
        /// Invalidates to erase the old rectangle and restarts the region at the press point with
        /// zero size.
        /// </summary>
        private void pictureBoxPage_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                pictureBoxPage.Invalidate();
                _regionOrigin = e.Location;
                _region.X = e.X;
                _region.Y = e.Y;
                _region.Width = 0;
                _region.Height = 0;
            }
        }

        /// <summary>
        /// Releasing the left button sets the final region from the release point.
        /// </summary>
        private void pictureBoxPage_MouseUp_1(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left)
                GetRegion(e);
        }

        /// <summary>
        /// While the left button is held, the rectangle follows the cursor and is repainted.
        /// </summary>
        private void pictureBoxPage_MouseMove(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                GetRegion(e);
                pictureBoxPage.Invalidate();
            }
        }
    }


}
