/*
 * Stores the document information fields as plain strings behind the IInfo properties, with no
 * checks or conversion.
 */
namespace Welsavex.Pdf.Metadata
{
    public class Info : IInfo
    {
        /// <summary>
        /// Each backing field starts as null, so an entry that was never set reads back as null,
        /// not empty.
        /// </summary>
        private string _title;
        private string _author;
        private string _subject;
        private string _keywords;
        private string _creator;
        private string _producer;
        private string _creationDate;
        private string _modDate;
        private string _trapped;

        public string Title{get{return _title;} set{_title = value;}}
        public string Author{get{return _author;} set{_author = value;}}
        public string Subject{get{return _subject;} set{_subject = value;}}
        public string Keywords{get{return _keywords;} set{_keywords = value;}}
        public string Creator{get{return _creator;} set{_creator = value;}}
        public string Producer{get{return _producer;} set{_producer = value;}}
        /// <summary>
        /// Dates are kept exactly as given, and nothing here parses or checks their format.
        /// </summary>
        public string CreationDate{get{return _creationDate;} set{_creationDate = value;}}
        public string ModDate{get{return _modDate;} set{_modDate = value;}}
        /// <summary>
        /// Any string is accepted for Trapped, and no set of allowed values is enforced.
        /// </summary>
        public string Trapped{get{return _trapped;} set{_trapped = value;}}
    }
}
