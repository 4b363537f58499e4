namespace Web_Application
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.IO;
    using Welsavex.OCR.Api;

    public class _Default : System.Web.UI.Page
    {
        private Ocr _ocr;
        private PreProcessor _preProcessor;

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Label Label1;
        protected FileUpload FileUploadSource;
        protected Label Label2;
        protected DropDownList DropDownListDestinationType;
        protected Table Table1;
        protected DropDownList DropDownListDespeckle;
        protected CheckBox CheckBoxAutorotate;
        protected CheckBox CheckBoxPictures;
        protected CheckBox CheckBoxTables;
        protected CheckBox CheckBoxDeskew;
        protected TextBox TextBoxBoxSize;
        protected TextBox TextBoxBinarize;
        protected DropDownList DropDownListLanguage;
        protected Button ButtonConvert;
        
        /// <summary>
        /// Called when form loaded first time.
        /// Builds the language list from the supported languages.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event argument.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Items are added only on the first request; on postbacks the list and its values come
            // back from view state, so adding them again would duplicate every language.
            if (!IsPostBack)
            {                
                // Generate languages dropdown from SupportedLanguages enum.
                String[] arrayLanguages = System.Enum.GetNames(typeof(SupportedLanguages));
                foreach (String lang in arrayLanguages)
                {
                    DropDownListLanguage.Items.Add(lang);
                }
                // Names and values both come from the enum in declaration order, so item i takes
                // the numeric value of the i-th name. SetupOcr casts that value back to
                // SupportedLanguages.
                int i = 0;
                System.Collections.IEnumerator languageValues = System.Enum.GetValues(typeof(SupportedLanguages)).GetEnumerator();
                while (languageValues.MoveNext())
                {
                    DropDownListLanguage.Items[i].Value = ((int)languageValues.Current).ToString();
                    i++;
                }
            }
        }

        /// <summary>
        /// Invokes the OCR engine once the file is selected and Convert button is pressed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event argument.</param>
        protected void ButtonConvert_Click(object sender, EventArgs e)
        {
            string sourceFilePath = "";
            try
            {
                if (FileUploadSource.HasFile)
                {
                    string extension = System.IO.Path.GetExtension(this.FileUploadSource.FileName);
                    // The upload is saved in the temp folder under a new unique name that keeps its
                    // extension, so uploads of the same name never replace each other.
                    sourceFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + extension);

                    this.FileUploadSource.SaveAs(sourceFilePath);

                    SetupOcr();

                    // conditions check if given input is bmp or tiff
                    if (extension.ToLower() == ".bmp")
                    {
                        _ocr.ReadBMPSource(sourceFilePath);
                    }
                    else if (extension.ToLower().Contains(".tif"))
                    {
                        _ocr.ReadTIFFSource(sourceFilePath);
                    }

                    // All three outputs are enabled before recognition, so any of them can be
                    // saved afterwards whichever type was chosen.
                    _ocr.EnablePdfOutput = true;
                    _ocr.EnableRtfOutput = true;
                    _ocr.EnableTextOutput = true;

                    // recognize the converted text returns boolean value in case of error
                    bool result = _ocr.Recognize(_preProcessor);
                    File.Delete(sourceFilePath);

                    if (result == true)
                    {
                        SaveOcrOutput();
                    }
                    else
                    {
                        // reports that recognition failed
                        Response.Write("ERROR");
                        Response.End();
                    }
                }
            }
            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
            {
                // prints exception messages and stack trace
                Response.Write(HttpUtility.HtmlEncode(ex.Message) + "<BR>" + HttpUtility.HtmlEncode(ex.StackTrace));
                Response.End();
            }
            // Ends the response on every path, including when no file was chosen, so the page
            // markup is never rendered after a conversion attempt.
            Response.End();
        }

        /// <summary>       
        /// This function saves the OCR output converted in any of the following format and type selected
        /// </summary>
        private void SaveOcrOutput()
        {
            // A new unique name in the temp folder; the extension added below chooses the content
            // type in DownloadFile.
            string destinationFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "output.");
            
            // The selected item's value picks the format: 0 is PDF, 1 is plain text, 2 is RTF. Any
            // other value matches no case, so nothing is saved and the path handed to DownloadFile
            // ends in a bare "output.".
            switch (System.Convert.ToInt32(DropDownListDestinationType.SelectedItem.Value))
            {
                case 0:
                    Response.Write("Saving PDF<BR>");
                    destinationFilePath += "pdf";
                    _ocr.SavePDFOutput(destinationFilePath, true);
                    break;
                case 1:
                    Response.Write("Saving TXT<BR>");
                    destinationFilePath += "txt";
                    _ocr.SaveTextOutput(destinationFilePath, true);
                    break;
                case 2:
                    Response.Write("Saving RTF<BR>");
                    destinationFilePath += "rtf";
                    _ocr.SaveRTFOutput(destinationFilePath, true);
                    break;
            }

            // Temporary files are removed only after the chosen output has been saved; a format
            // that was not saved here cannot be saved later from the same Ocr object.
            _ocr.DeleteTemporaryFiles();
            this.DownloadFile(destinationFilePath, true);
            File.Delete(destinationFilePath);
        }

        /// <summary>
        /// This function creates the Ocr object and the Pre Processor object
        /// from the selected options; the Pre Processor is used along with
        /// the Ocr object to recognize text
        /// </summary>
        private void SetupOcr()
        {
            _ocr = new Ocr();
            _ocr.EnableDebugOutput = 16383;
            _ocr.Language = (SupportedLanguages)System.Convert.ToInt32(DropDownListLanguage.SelectedItem.Value);
            _ocr.ResourceFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, System.Web.Configuration.WebConfigurationManager.AppSettings["ResourceFolder"]));
            _preProcessor = new PreProcessor();
            _preProcessor.Autorotate = this.CheckBoxAutorotate.Checked;
            // Binarize and BoxSize are set only when their boxes hold text. Text that is not an
            // integer throws a FormatException, which the handler in ButtonConvert_Click reports.
            if (!string.IsNullOrEmpty(this.TextBoxBinarize.Text))
            {
                _preProcessor.Binarize = Convert.ToInt32(TextBoxBinarize.Text);
            }
            if (!string.IsNullOrEmpty(this.TextBoxBoxSize.Text))
            {
                _preProcessor.BoxSize = Convert.ToInt32(TextBoxBoxSize.Text);
            }
            _preProcessor.Deskew = this.CheckBoxDeskew.Checked;
            // The despeckle level is the selected position in the list, not the item's value, so
            // the list order must match the levels.
            _preProcessor.Despeckle = DropDownListDespeckle.SelectedIndex;
            // The checkbox asks to keep pictures, which is why its value is inverted here.
            _preProcessor.NoPictures = !this.CheckBoxPictures.Checked;
            _preProcessor.Tables = this.CheckBoxTables.Checked;
        }

        /// <summary>
        /// Sends the given file to the client and sets the respective Content type
        /// </summary>
        /// <param name="fileName">Input filename  that has to be downloaded</param>
        /// <param name="forceDownload">Whether the file is sent as an attachment</param>
        private void DownloadFile(string fileName, bool forceDownload)
        {
            string name = System.IO.Path.GetFileName(fileName);
            string ext = System.IO.Path.GetExtension(fileName);
            string type;

            type = "";
            // ext is empty but never null for a path; an extension not in the list leaves the
            // content type unset.
            if (ext != null)
            {
                switch (ext.ToLower())
                {
                    case ".htm":
                    case ".html":
                        type = "text/HTML";
                        break;

                    case ".txt":
                        type = "text/plain";
                        break;

                    case ".doc":
                    case ".rtf":
                        type = "Application/msword";
                        break;

                    case ".pdf":
                        type = "Application/pdf";
                        break;

                }
            }
            // Clear discards the status lines such as "Saving PDF<BR>" written earlier, so that
            // only the file bytes are sent as the attachment.
            if (forceDownload)
            {
                Response.Clear();
                Response.AppendHeader("content-disposition", "attachment; filename=" + name);
            }
            if (type != "")
                Response.ContentType = type;

            Response.WriteFile(fileName, true);
        }
    }
}
