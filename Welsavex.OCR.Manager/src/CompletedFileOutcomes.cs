using System;

namespace Welsavex.OCR.Manager
{
    /// <summary>
    /// Class contains results from file processing
    /// </summary>
    public class CompletedFileOutcomes
    {
        string filePath;
        int[] scores;

        /// <summary>
        /// Constructor for the CompletedFileOutcomes class.
        /// </summary>
        /// <param name="filePath">Formatted string containing the file name, batch id and set / doc number</param>
        /// <param name="outcome">Processing outcome</param>
        /// <param name="scores">Array of OCR confidence scores</param>
        public CompletedFileOutcomes(string filePath, int outcome, int [] scores)
        {
            // The formatted path is kept as given and is not parsed here.
            this.filePath = filePath;
            // Any integer is stored as the outcome; no range is checked.
            this.Outcome = outcome;
            // The caller's array is kept by reference and null is accepted, so Scores later
            // returns exactly what was passed here.
            this.scores = scores;
        }

        /// <summary>
        /// Gets or sets the file location
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the file processing outcome
        /// </summary>
        public int Outcome { get; set; }

        /// <summary>
        /// Gets or sets the file OCR confidence scores
        /// </summary>
        public int[] Scores
        {
            get
            {
                // The getter returns the stored array itself, not a copy, so element changes made
                // through it are visible to every holder of this object.
                return scores;
            }
            set
            {
                scores = value;
            }
        }
    }
}
