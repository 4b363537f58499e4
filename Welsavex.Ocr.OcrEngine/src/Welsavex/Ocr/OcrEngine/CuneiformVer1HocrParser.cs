/*
 * Parses a text file of OCR output into a list of words, each made of characters that carry a
 * four-integer bounding box. LoadFile reads the whole file into one string, and BuildWordLists
 * walks that string with a shared cursor, pos. For each entry, NextTag finds a tag,
 * NextStringToken takes the text that follows it, and NextValue takes the coordinate value after
 * that. Each call starts where the previous one left pos, so the three must run in that order. The
 * text is rewritten through the tags table, split on spaces, and paired character by character
 * with the coordinate tokens, while the bbox table supplies substitute characters for whole
 * matching words.
 */
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Definitions.Interfaces;
using Welsavex.OCR.Definitions.Structs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Welsavex.Ocr.OcrEngine
{
    /// <summary>
    /// Holds all parse state in instance fields (the loaded text, the cursor and the result list),
    /// so an instance parses one file at a time and each LoadFile overwrites what the previous one
    /// left.
    /// </summary>
    public class CuneiformVer1HocrParser : IOcrOutputParser
    {
        /// <summary>
        /// Full contents of the last loaded file; every scanning helper indexes into this string
        /// with pos.
        /// </summary>
        private String _input;
        /// <summary>
        /// Replacement pairs applied, in turn, to every content string before it is split into
        /// words; built once by Initialize and never changed afterwards.
        /// </summary>
        private Dictionary<String, String> tags;
        /// <summary>
        /// Maps a whole word's text to the characters that are recorded for it in place of the
        /// word's own characters; looked up once per word in BuildWordLists.
        /// </summary>
        private Dictionary<String, String> bbox;
        /// <summary>
        /// Scan cursor shared by NextTag, NextStringToken and NextValue; each reads from it and
        /// moves it forward, and the value -1 marks the end of the scan and stops the loop in
        /// BuildWordLists.
        /// </summary>
        private int pos;
        /// <summary>
        /// Result of the latest parse, exposed through Words; a new collection is created at the
        /// start of every BuildWordLists call rather than appended to.
        /// </summary>
        private IWords _words;
        private ILines _lines;

        /// <summary>
        /// Leaves the parser with no text and no words; the lookup tables are ready after
        /// construction, so LoadFile can be called at once.
        /// </summary>
        public CuneiformVer1HocrParser()
        {
            // An empty string rather than null, so Length checks on an unloaded parser read 0
            // instead of throwing.
            _input = "";
            _words = null;
            _lines = null;
            tags = null;
            bbox = null;
            pos = 0;
            // Without this call tags and bbox stay null, and parsing would throw
            // NullReferenceException at the foreach over tags or at bbox.TryGetValue.
            Initialize();
        }

        /// <summary>
        /// Null until the first LoadFile; because BuildWordLists replaces the collection before
        /// scanning, an exception during parsing leaves here the words gathered up to that point.
        /// </summary>
        public IWords Words { get { return _words; } }

        public ILines Lines { get { return _lines; } }

        /// <summary>
        /// Opens the file before touching any state, so if StreamReader cannot open the path its
        /// exception leaves the previous text, cursor and words as they were.
        /// </summary>
        public void LoadFile(string filePath)
        {
            #region Load hocr file content
            using (System.IO.TextReader tx = new StreamReader(filePath))
            {
                // The previous parse leaves pos at -1 or at the end of the old text; without the
                // reset the loop in BuildWordLists would exit at once and yield an empty list.
                pos = 0;
                _input = tx.ReadToEnd();
                tx.Close();
                // Parsing starts only after the whole file is in memory, since the helpers search
                // forward through _input with IndexOf and need the complete text.
                BuildWordLists();
            }
            #endregion
        }

        /// <summary>
        /// Turns _input into WordData entries by repeating tag, text and coordinate extraction
        /// until pos leaves the text. Within one entry the coordinate tokens are consumed four per
        /// character, left to right, across all words of that entry's text.
        /// </summary>
        private void BuildWordLists()
        {
            _words = new Welsavex.OCR.Definitions.Words();
           
            #region Iterate hocr string
            // Ends either when a helper sets pos to -1 or when pos has moved past the last
            // character.
            while (pos > -1 && pos < _input.Length)
            {
                #region Word found
                #region Get Tag

                // The tag's text serves only as a gate: it is checked for emptiness and then not
                // used again.
                var tag = NextTag();
                // Once NextTag finds no further tag it sets pos to -1, so this continue returns to
                // the loop test and the loop ends.
                if (String.IsNullOrEmpty(tag)) continue;

                // Reads the text that starts right where NextTag left pos, up to the nearer of its
                // two end markers.
                String content = NextStringToken();
                if (String.IsNullOrEmpty(content)) continue;

                // Called only after a non-empty content, so the coordinate value read here is the
                // one belonging to that content.
                String positions = NextValue();
                if (String.IsNullOrEmpty(positions)) continue;

                #endregion

                // Restarts for every entry, because each coordinate value covers only the text of
                // its own entry.
                int chrIdx = 0;
                // Rewrites one decoded substring into another and then splits on single spaces,
                // leaving a flat array of integer tokens that the loops below read four at a time.
                String[] data = positions.Replace(PumaHelper.DecodeString(831017497, 14, 8, 4), PumaHelper.DecodeString(831018459, 2, 3, 6)).Split(' ');

                #region Replace specific tags

                // Applied one after another in the dictionary's enumeration order, so a later pair
                // can act on text an earlier pair produced. Because this happens before splitting,
                // a replacement changes word lengths and with them the number of coordinate tokens
                // each word consumes.
                foreach (var entry in tags)
                {
                    content = content.Replace(entry.Key, entry.Value);
                }

                // Splitting on single spaces gives an empty entry between two adjacent spaces;
                // such an entry reads no tokens, since its loop runs zero times. For example,
                // content "ab cd" yields "ab" with tokens 0–7 and "cd" with tokens 8–15, so the
                // value must hold 16 tokens. The spaces themselves consume none.
                string[] words = content.Split(' ');

                #endregion
                #region Get Words

                // chrIdx is not reset between words, so every word continues from where the
                // previous word of the same entry stopped in data.
                for (int wrdIdx = 0; wrdIdx < words.Length; ++wrdIdx)
                {
                    var word = new WordData();
                    
                    #region Get Word Characters

                    // The lookup uses the word after the tags replacements, so bbox keys must
                    // match the replaced form of the text.
                    var wordText = words[wrdIdx];
                    String charPositions;
                    // On a match, the characters of the mapped value are stored instead of the
                    // word's own characters, but the coordinate cursor is still moved as if the
                    // original word had been read.
                    if (bbox.TryGetValue(wordText, out charPositions))
                    {
                        // Each character of the mapped value takes the next four tokens from data,
                        // in the same order as the plain path.
                        for (int i = 0; i < charPositions.Length; i++)
                        {
                            char chr = charPositions[i];

                            // C# evaluates arguments left to right, so the four chrIdx++ reads
                            // take four consecutive tokens in order. If data runs out, indexing
                            // throws IndexOutOfRangeException, and a token that is not an integer,
                            // including an empty one, makes Convert.ToInt32 throw FormatException.
                            var chardata = new BBoxData(
                                Convert.ToInt32(data[chrIdx++], CultureInfo.InvariantCulture),
                                Convert.ToInt32(data[chrIdx++], CultureInfo.InvariantCulture),
                                Convert.ToInt32(data[chrIdx++], CultureInfo.InvariantCulture),
                                Convert.ToInt32(data[chrIdx++], CultureInfo.InvariantCulture)
                            );

                            word.Add(new CharacterData(chr, chardata));
                        }
                        // Skips the tokens of the word characters that were not emitted, so the
                        // total consumed is always four times the word length. For example, a
                        // five-character word mapped to two characters reads 8 tokens, skips 12,
                        // and ends 20 tokens on.
                        chrIdx += 4 * (wordText.Length - charPositions.Length);
                    }
                    else
                    {
                        // Plain path: every character of the word, after the tag replacements,
                        // takes its own four coordinate tokens.
                        for (int i = 0; i < wordText.Length; i++)
                        {
                            char chr = wordText[i];

                            var chardata = new BBoxData(
                                Convert.ToInt32(data[chrIdx++], CultureInfo.InvariantCulture),
                                Convert.ToInt32(data[chrIdx++], CultureInfo.InvariantCulture),
                                Convert.ToInt32(data[chrIdx++], CultureInfo.InvariantCulture),
                                Convert.ToInt32(data[chrIdx++], CultureInfo.InvariantCulture)
                            );

                            word.Add(new CharacterData(chr, chardata));
                        }
                    }

                    #endregion

                    // Words whose Word text comes out empty are dropped, for example the empty
                    // pieces that splitting on repeated spaces produces.
                    if (!String.IsNullOrEmpty(word.Word))
                        _words.Add(word);
                } 
                #endregion
                #endregion
            }
            #endregion

        }

        #region Utility Functionality

        /// <summary>
        /// Returns the text of the next tag after pos and moves pos past its closing marker. When
        /// no tag remains, it returns the default value and sets pos to -1.
        /// </summary>
        private String NextTag()
        {
            // Default result, returned unchanged when the scan has already ended or no further tag
            // exists.
            String output = PumaHelper.DecodeString(831018459, 9, 4, 6);
            // A finished scan stays finished: once pos is -1, no further search is made.
            if (pos <= -1) return output;

            // Finds the opening marker of the next tag; start then points just past that marker.
            int start = FindAfter(PumaHelper.DecodeString(831017562, 1, 11, 3), pos);
            // After the last word no further tag follows, so the scan ends there.
            if (start <= -1) { pos = -1; return output; }
            // Searches from just inside the tag for a second marker, so the returned text begins
            // after it rather than at the tag's start.
            start = FindAfter(PumaHelper.DecodeString(831017914, 9, 13, 5), start);
            // The end of the tag text is the first closing marker at or after start.
            int end = _input.IndexOf(PumaHelper.DecodeString(831017597, 13, 6, 6), start);
            output = _input.Substring(start, end - start);
            // Moves pos past the end by the length of a decoded marker, so the following
            // NextStringToken reads from just after the tag.
            pos = end + PumaHelper.DecodeString(831017594, 9, 13, 1).Length;
            return output;
        }

        /// <summary>
        /// Returns the text from pos up to the nearer of two end markers, and leaves pos on that
        /// marker. If neither marker occurs, it returns the default value and pos becomes -1.
        /// </summary>
        private String NextStringToken()
        {
            // Default result, used when neither end marker is found after pos.
            String output = PumaHelper.DecodeString(831018457, 7, 1, 4);
            int start = pos;
            // IndexOf returns -1 when a marker is missing; compared as unsigned, -1 lies past every
            // real index, so the end is the nearer of the markers that occur after pos, and -1
            // only when neither does.
            int end = (int)Math.Min(
                (uint)_input.IndexOf(PumaHelper.DecodeString(831017540, 9, 5, 0), pos),
                (uint)_input.IndexOf(PumaHelper.DecodeString(831017540, 15, 6, 8), pos));

            // The substring is taken only when a marker was found; otherwise end is -1 and
            // Substring would throw.
            if (end > -1)
            {
                output = _input.Substring(start, end - start);
                // A token that exactly equals one decoded value is replaced as a whole by another,
                // before BuildWordLists applies the tags table to it.
                if (output == PumaHelper.DecodeString(831017559, 6, 6, 2))
                    output = PumaHelper.DecodeString(831018461, 5, 4, 0);
            }

            // pos is left on the marker itself, not past it, so the next search starts there. When
            // no marker was found, pos becomes -1, which ends the loop in BuildWordLists.
            pos = end;
            return output;
        }

        /// <summary>
        /// Returns the text between an opening marker found at or after pos and the next closing
        /// marker, then moves pos past the closing marker. It expects both markers to follow pos. A
        /// missing opening marker leaves start at -1, which IndexOf rejects with
        /// ArgumentOutOfRangeException, so such input ends LoadFile with an exception.
        /// </summary>
        private String NextValue()
        {
            int start = FindAfter(PumaHelper.DecodeString(831017583, 12, 15, 3), pos);
            int end = _input.IndexOf(PumaHelper.DecodeString(831017593, 6, 5, 2), start);
            var output = _input.Substring(start, end - start);
            // Advances by the length of a decoded marker from the closing index, so the next
            // NextTag search starts after this value.
            pos = end + PumaHelper.DecodeString(831017596, 7, 13, 7).Length;
            return output;
        }

        /// <summary>
        /// Searches _input for text from start. For a match at a positive index it returns the
        /// position just after the match, which is where the wanted content begins. A miss returns
        /// -1 unchanged so callers can test for it.
        /// </summary>
        private int FindAfter(String text, int start)
        {
            int idx = _input.IndexOf(text, start);
            if (idx > 0)
                idx += text.Length;
            return idx;
        }

        #endregion

        /// <summary>
        /// Fills the two lookup tables used by BuildWordLists. The collection initializers call
        /// Add, so a repeated key in either table would throw ArgumentException from the
        /// constructor.
        /// </summary>
        private void Initialize()
        {
            // Each pair replaces every occurrence of its key in a content string with its value.
            // The pairs run in sequence on the same string, so their combined effect depends on
            // enumeration order and on whether one pair's output contains another pair's key.
            tags = new Dictionary<string, string>()
            {
                { PumaHelper.DecodeString(831017875, 9, 4, 7), PumaHelper.DecodeString(831017883, 7, 15, 7) },
                { PumaHelper.DecodeString(831017880, 7, 11, 0), PumaHelper.DecodeString(831017956, 5, 6, 7) },
                { PumaHelper.DecodeString(831017961, 9, 13, 6), PumaHelper.DecodeString(831017974, 7, 6, 0) },
                { PumaHelper.DecodeString(831017971, 12, 13, 1), PumaHelper.DecodeString(831017977, 4, 11, 2) },
                { PumaHelper.DecodeString(831017935, 12, 5, 8), PumaHelper.DecodeString(831017928, 0, 13, 5) },
                { PumaHelper.DecodeString(831017930, 15, 1, 3), PumaHelper.DecodeString(831017945, 13, 15, 7) },
                { PumaHelper.DecodeString(831017946, 8, 9, 0), PumaHelper.DecodeString(831017766, 8, 2, 6) },
                { PumaHelper.DecodeString(831017772, 14, 8, 0), PumaHelper.DecodeString(831017787, 7, 15, 8) },
                { PumaHelper.DecodeString(831017791, 1, 1, 0), PumaHelper.DecodeString(831017730, 14, 6, 5) },
                { PumaHelper.DecodeString(831017734, 8, 4, 5), PumaHelper.DecodeString(831017746, 14, 10, 4) },
                { PumaHelper.DecodeString(831017751, 8, 6, 5), PumaHelper.DecodeString(831017756, 7, 6, 7) },
                { PumaHelper.DecodeString(831017829, 15, 11, 2), PumaHelper.DecodeString(831017832, 0, 15, 7) },
                { PumaHelper.DecodeString(831017836, 5, 4, 7), PumaHelper.DecodeString(831017846, 2, 5, 6) },
                { PumaHelper.DecodeString(831017854, 14, 4, 2), PumaHelper.DecodeString(831017798, 8, 15, 3) },
                { PumaHelper.DecodeString(831017799, 11, 1, 6), PumaHelper.DecodeString(831017809, 2, 5, 6) },
                { PumaHelper.DecodeString(831017813, 7, 10, 6), PumaHelper.DecodeString(831017811, 2, 0, 8) },
                { PumaHelper.DecodeString(831020193, 3, 7, 6), PumaHelper.DecodeString(831020207, 10, 8, 0) },
                { PumaHelper.DecodeString(831020201, 2, 1, 2), PumaHelper.DecodeString(831020210, 13, 8, 1) },
                { PumaHelper.DecodeString(831020222, 14, 6, 1), PumaHelper.DecodeString(831020172, 5, 15, 8) },
                { PumaHelper.DecodeString(831020163, 4, 15, 3), PumaHelper.DecodeString(831020172, 2, 11, 4) },
                { PumaHelper.DecodeString(831020183, 9, 12, 3), PumaHelper.DecodeString(831020184, 3, 9, 3) },
                { PumaHelper.DecodeString(831020261, 13, 3, 2), PumaHelper.DecodeString(831020270, 15, 15, 2) },
                { PumaHelper.DecodeString(831020271, 2, 4, 7), PumaHelper.DecodeString(831020278, 1, 6, 7) },
                { PumaHelper.DecodeString(831020282, 9, 14, 7), PumaHelper.DecodeString(831020231, 8, 3, 4) },
                { PumaHelper.DecodeString(831020231, 11, 2, 8), PumaHelper.DecodeString(831020243, 8, 14, 6) },
                { PumaHelper.DecodeString(831020241, 4, 0, 0), PumaHelper.DecodeString(831020065, 12, 1, 7) },
                { PumaHelper.DecodeString(831020068, 13, 15, 6), PumaHelper.DecodeString(831020077, 13, 15, 4) },
                { PumaHelper.DecodeString(831020087, 14, 14, 2), PumaHelper.DecodeString(831020088, 0, 3, 3) },
                { PumaHelper.DecodeString(831020033, 9, 2, 6), PumaHelper.DecodeString(831020041, 9, 9, 5) },
                { PumaHelper.DecodeString(831020047, 12, 1, 7), PumaHelper.DecodeString(831020052, 7, 7, 5) },
                { PumaHelper.DecodeString(831020057, 10, 4, 4), PumaHelper.DecodeString(831020129, 3, 11, 2) },
                { PumaHelper.DecodeString(831020135, 1, 5, 8), PumaHelper.DecodeString(831020147, 1, 4, 1) },
                { PumaHelper.DecodeString(831020157, 6, 11, 3), PumaHelper.DecodeString(831020109, 3, 9, 8) },
                { PumaHelper.DecodeString(831020099, 8, 11, 2), PumaHelper.DecodeString(831020124, 15, 15, 8) },
                { PumaHelper.DecodeString(831020118, 6, 10, 6), PumaHelper.DecodeString(831020451, 15, 15, 4) },
                { PumaHelper.DecodeString(831020459, 2, 5, 8), PumaHelper.DecodeString(831020461, 0, 3, 4) },
                { PumaHelper.DecodeString(831020464, 15, 11, 5), PumaHelper.DecodeString(831020473, 8, 14, 1) },
                { PumaHelper.DecodeString(831020419, 8, 8, 7), PumaHelper.DecodeString(831020419, 2, 3, 8) },
                { PumaHelper.DecodeString(831020432, 14, 9, 7), PumaHelper.DecodeString(831020446, 4, 15, 4) },
                { PumaHelper.DecodeString(831020512, 8, 10, 6), PumaHelper.DecodeString(831020527, 9, 13, 3) },
                { PumaHelper.DecodeString(831020520, 6, 2, 0), PumaHelper.DecodeString(831020540, 3, 14, 3) },
                { PumaHelper.DecodeString(831020531, 14, 5, 8), PumaHelper.DecodeString(831020484, 4, 4, 4) },
                { PumaHelper.DecodeString(831020484, 1, 15, 8), PumaHelper.DecodeString(831020500, 1, 6, 6) },
                { PumaHelper.DecodeString(831020506, 12, 3, 4), PumaHelper.DecodeString(831020320, 10, 1, 4) },
                { PumaHelper.DecodeString(831020323, 8, 14, 3), PumaHelper.DecodeString(831018462, 12, 8, 3) },
                { PumaHelper.DecodeString(831020339, 5, 5, 4), PumaHelper.DecodeString(831020349, 2, 2, 7) },
                { PumaHelper.DecodeString(831020289, 6, 5, 7), PumaHelper.DecodeString(831020296, 0, 3, 5) },
                { PumaHelper.DecodeString(831020302, 5, 9, 7), PumaHelper.DecodeString(831020317, 9, 2, 2) },
                { PumaHelper.DecodeString(831020307, 15, 6, 8), PumaHelper.DecodeString(831020386, 14, 12, 2) },
                { PumaHelper.DecodeString(831020393, 9, 12, 5), PumaHelper.DecodeString(831020403, 15, 11, 0) },
                { PumaHelper.DecodeString(831020415, 8, 2, 0), PumaHelper.DecodeString(831020357, 15, 15, 7) },
                { PumaHelper.DecodeString(831020361, 0, 15, 7), PumaHelper.DecodeString(831020371, 15, 10, 7) },
                { PumaHelper.DecodeString(831020369, 13, 12, 1), PumaHelper.DecodeString(831020377, 9, 4, 0) },
                { PumaHelper.DecodeString(831020705, 1, 14, 4), PumaHelper.DecodeString(831020715, 6, 13, 6) },
                { PumaHelper.DecodeString(831020713, 4, 6, 0), PumaHelper.DecodeString(831020729, 4, 8, 5) },
                { PumaHelper.DecodeString(831020731, 11, 7, 3), PumaHelper.DecodeString(831020682, 9, 7, 5) },
                { PumaHelper.DecodeString(831020682, 15, 6, 1), PumaHelper.DecodeString(831020699, 6, 8, 5) },
                { PumaHelper.DecodeString(831020699, 2, 15, 1), PumaHelper.DecodeString(831020774, 2, 0, 6) },
                { PumaHelper.DecodeString(831020780, 9, 15, 0), PumaHelper.DecodeString(831020791, 8, 14, 4) },
                { PumaHelper.DecodeString(831020793, 4, 1, 6), PumaHelper.DecodeString(831020742, 11, 10, 2) },
                { PumaHelper.DecodeString(831020740, 5, 11, 4), PumaHelper.DecodeString(831020756, 7, 3, 3) },
                { PumaHelper.DecodeString(831020753, 8, 4, 2), PumaHelper.DecodeString(831020580, 14, 9, 2) },
                { PumaHelper.DecodeString(831020581, 13, 10, 7), PumaHelper.DecodeString(831020586, 9, 3, 3) },
                { PumaHelper.DecodeString(831020594, 6, 2, 7), PumaHelper.DecodeString(831020600, 8, 11, 3) },
                { PumaHelper.DecodeString(831020546, 13, 3, 5), PumaHelper.DecodeString(831020553, 13, 4, 5) },
                { PumaHelper.DecodeString(831020555, 13, 4, 3), PumaHelper.DecodeString(831020569, 1, 1, 6) },
                { PumaHelper.DecodeString(831020572, 11, 10, 7), PumaHelper.DecodeString(831020647, 7, 9, 6) },
                { PumaHelper.DecodeString(831020651, 10, 10, 6), PumaHelper.DecodeString(831020656, 9, 11, 3) },
                { PumaHelper.DecodeString(831020669, 6, 11, 2), PumaHelper.DecodeString(831020613, 7, 5, 7) },
                { PumaHelper.DecodeString(831020618, 2, 12, 4), PumaHelper.DecodeString(831020637, 13, 10, 8) },
                { PumaHelper.DecodeString(831020625, 10, 10, 0), PumaHelper.DecodeString(831020975, 15, 1, 8) },
                { PumaHelper.DecodeString(831020960, 2, 12, 3), PumaHelper.DecodeString(831020978, 8, 13, 4) },
                { PumaHelper.DecodeString(831020983, 1, 14, 5), PumaHelper.DecodeString(831020991, 10, 13, 4) },
                { PumaHelper.DecodeString(831020935, 4, 3, 0), PumaHelper.DecodeString(831020937, 5, 7, 4) },
                { PumaHelper.DecodeString(831020940, 7, 5, 5), PumaHelper.DecodeString(831020951, 3, 14, 8) },
                { PumaHelper.DecodeString(831020952, 13, 14, 3), PumaHelper.DecodeString(831021038, 11, 13, 0) },
                { PumaHelper.DecodeString(831021026, 12, 11, 8), PumaHelper.DecodeString(831021044, 15, 7, 5) },
                { PumaHelper.DecodeString(831021045, 10, 13, 8), PumaHelper.DecodeString(831020999, 4, 5, 7) },
                { PumaHelper.DecodeString(831021000, 15, 8, 4), PumaHelper.DecodeString(831021018, 14, 8, 8) },
                { PumaHelper.DecodeString(831021021, 8, 5, 3), PumaHelper.DecodeString(831020838, 6, 7, 1) },
                { PumaHelper.DecodeString(831020837, 7, 14, 6), PumaHelper.DecodeString(831020849, 3, 10, 7) },
                { PumaHelper.DecodeString(831020858, 9, 6, 8), PumaHelper.DecodeString(831020857, 9, 13, 0) },
                { PumaHelper.DecodeString(831020804, 7, 4, 1), PumaHelper.DecodeString(831020813, 8, 10, 6) },
                { PumaHelper.DecodeString(831020818, 12, 3, 5), PumaHelper.DecodeString(831020828, 7, 4, 0) },
                { PumaHelper.DecodeString(831020827, 7, 15, 3), PumaHelper.DecodeString(831020899, 9, 2, 3) },
                { PumaHelper.DecodeString(831020904, 11, 5, 4), PumaHelper.DecodeString(831020913, 14, 8, 2) },
                { PumaHelper.DecodeString(831020923, 1, 7, 4), PumaHelper.DecodeString(831020867, 14, 11, 1) },
                { PumaHelper.DecodeString(831020870, 6, 5, 8), PumaHelper.DecodeString(831020880, 11, 7, 5) },
                { PumaHelper.DecodeString(831020883, 10, 15, 2), PumaHelper.DecodeString(831019170, 9, 10, 5) },
                { PumaHelper.DecodeString(831019169, 10, 0, 2), PumaHelper.DecodeString(831019187, 6, 12, 5) },
                { PumaHelper.DecodeString(831019188, 9, 15, 6), PumaHelper.DecodeString(831019193, 9, 13, 2) },
                { PumaHelper.DecodeString(831019139, 14, 8, 4), PumaHelper.DecodeString(831019148, 3, 7, 6) },
                { PumaHelper.DecodeString(831019159, 7, 14, 1), PumaHelper.DecodeString(831019161, 0, 1, 4) },
                { PumaHelper.DecodeString(831019153, 12, 11, 8), PumaHelper.DecodeString(831019240, 1, 15, 4) },
                { PumaHelper.DecodeString(831019241, 13, 2, 1), PumaHelper.DecodeString(831019256, 15, 3, 6) },
                { PumaHelper.DecodeString(831019262, 14, 10, 4), PumaHelper.DecodeString(831019205, 6, 4, 6) },
                { PumaHelper.DecodeString(831019209, 11, 12, 6), PumaHelper.DecodeString(831019222, 2, 13, 4) },
                { PumaHelper.DecodeString(831019222, 8, 6, 8), PumaHelper.DecodeString(831019040, 7, 2, 4) },
                { PumaHelper.DecodeString(831019046, 12, 10, 6), PumaHelper.DecodeString(831019041, 11, 10, 8) },
                { PumaHelper.DecodeString(831019061, 3, 8, 0), PumaHelper.DecodeString(831019056, 1, 12, 8) },
                { PumaHelper.DecodeString(831019010, 12, 14, 6), PumaHelper.DecodeString(831019023, 4, 5, 2) },
                { PumaHelper.DecodeString(831019022, 7, 0, 7), PumaHelper.DecodeString(831019034, 11, 5, 5) },
                { PumaHelper.DecodeString(831019033, 6, 10, 2), PumaHelper.DecodeString(831019110, 8, 9, 7) },
                { PumaHelper.DecodeString(831019112, 10, 5, 5), PumaHelper.DecodeString(831019131, 15, 2, 8) },
                { PumaHelper.DecodeString(831019130, 8, 2, 5), PumaHelper.DecodeString(831019076, 10, 2, 0) },
                { PumaHelper.DecodeString(831019078, 12, 10, 6), PumaHelper.DecodeString(831019102, 12, 5, 8) },
                { PumaHelper.DecodeString(831019098, 9, 3, 8), PumaHelper.DecodeString(831019101, 11, 15, 0) },
                { PumaHelper.DecodeString(831019097, 2, 1, 0), PumaHelper.DecodeString(831019436, 10, 4, 2) },
                { PumaHelper.DecodeString(831019434, 3, 10, 0), PumaHelper.DecodeString(831019450, 6, 7, 8) },
                { PumaHelper.DecodeString(831019453, 11, 13, 3), PumaHelper.DecodeString(831019394, 11, 11, 6) },
                { PumaHelper.DecodeString(831019393, 12, 13, 1), PumaHelper.DecodeString(831019408, 13, 14, 7) },
                { PumaHelper.DecodeString(831019413, 4, 10, 6), PumaHelper.DecodeString(831019419, 14, 15, 2) },
                { PumaHelper.DecodeString(831019494, 8, 14, 3), PumaHelper.DecodeString(831019497, 13, 13, 3) },
                { PumaHelper.DecodeString(831019510, 4, 14, 0), PumaHelper.DecodeString(831019515, 15, 7, 7) },
                { PumaHelper.DecodeString(831019516, 12, 6, 4), PumaHelper.DecodeString(831019457, 9, 0, 1) },
                { PumaHelper.DecodeString(831019464, 2, 14, 4), PumaHelper.DecodeString(831019472, 13, 15, 4) },
                { PumaHelper.DecodeString(831019473, 3, 4, 1), PumaHelper.DecodeString(831019482, 10, 5, 1) },
                { PumaHelper.DecodeString(831019298, 11, 4, 5), PumaHelper.DecodeString(831019305, 9, 13, 6) },
                { PumaHelper.DecodeString(831019311, 0, 13, 4), PumaHelper.DecodeString(831019323, 11, 6, 8) },
                { PumaHelper.DecodeString(831019320, 4, 12, 7), PumaHelper.DecodeString(831019268, 5, 1, 3) },
                { PumaHelper.DecodeString(831019271, 7, 11, 4), PumaHelper.DecodeString(831019283, 12, 12, 5) },
                { PumaHelper.DecodeString(831019282, 14, 11, 0), PumaHelper.DecodeString(831019282, 4, 9, 8) },
                { PumaHelper.DecodeString(831019363, 13, 10, 5), PumaHelper.DecodeString(831019371, 3, 3, 4) },
                { PumaHelper.DecodeString(831019370, 12, 2, 1), PumaHelper.DecodeString(831019380, 10, 8, 5) },
                { PumaHelper.DecodeString(831019388, 8, 6, 1), PumaHelper.DecodeString(831019328, 9, 8, 4) },
                { PumaHelper.DecodeString(831019329, 11, 14, 1), PumaHelper.DecodeString(831019351, 10, 2, 1) },
                { PumaHelper.DecodeString(831019351, 0, 15, 5), PumaHelper.DecodeString(831019353, 11, 11, 4) },
                { PumaHelper.DecodeString(831019352, 9, 12, 1), PumaHelper.DecodeString(831019682, 6, 13, 2) },
                { PumaHelper.DecodeString(831019691, 5, 0, 7), PumaHelper.DecodeString(831019697, 2, 9, 5) },
                { PumaHelper.DecodeString(831019704, 15, 12, 8), PumaHelper.DecodeString(831019705, 7, 3, 1) },
                { PumaHelper.DecodeString(831019655, 8, 4, 3), PumaHelper.DecodeString(831019660, 12, 8, 1) },
                { PumaHelper.DecodeString(831019663, 6, 3, 6), PumaHelper.DecodeString(831019674, 14, 3, 4) },
                { PumaHelper.DecodeString(831019672, 11, 0, 2), PumaHelper.DecodeString(831019751, 6, 1, 4) },
                { PumaHelper.DecodeString(831019752, 14, 2, 7), PumaHelper.DecodeString(831019760, 10, 3, 5) },
                { PumaHelper.DecodeString(831019765, 9, 9, 4), PumaHelper.DecodeString(831019718, 4, 11, 2) },
                { PumaHelper.DecodeString(831019715, 6, 9, 3), PumaHelper.DecodeString(831019727, 2, 2, 6) },
                { PumaHelper.DecodeString(831019734, 15, 12, 3), PumaHelper.DecodeString(831019736, 8, 15, 2) },
                { PumaHelper.DecodeString(831019555, 5, 7, 5), PumaHelper.DecodeString(831019563, 5, 7, 7) },
                { PumaHelper.DecodeString(831019565, 7, 8, 5), PumaHelper.DecodeString(831019575, 6, 8, 6) },
                { PumaHelper.DecodeString(831019581, 12, 13, 0), PumaHelper.DecodeString(831019523, 10, 3, 0) },
                { PumaHelper.DecodeString(831019527, 7, 2, 8), PumaHelper.DecodeString(831019537, 1, 7, 4) },
                { PumaHelper.DecodeString(831019540, 7, 9, 5), PumaHelper.DecodeString(831019618, 0, 7, 7) },
                { PumaHelper.DecodeString(831019619, 8, 6, 2), PumaHelper.DecodeString(831019636, 14, 5, 2) },
                { PumaHelper.DecodeString(831019636, 10, 4, 6), PumaHelper.DecodeString(831019642, 11, 13, 0) },
                { PumaHelper.DecodeString(831019591, 10, 0, 1), PumaHelper.DecodeString(831019596, 11, 5, 0) },
                { PumaHelper.DecodeString(831019594, 5, 5, 2), PumaHelper.DecodeString(831019604, 4, 0, 5) },
                { PumaHelper.DecodeString(831019611, 2, 3, 6), PumaHelper.DecodeString(831019939, 3, 13, 0) },
                { PumaHelper.DecodeString(831019943, 10, 6, 8), PumaHelper.DecodeString(831019954, 6, 13, 0) },
                { PumaHelper.DecodeString(831019967, 13, 14, 1), PumaHelper.DecodeString(831019965, 4, 0, 4) },
                { PumaHelper.DecodeString(831019917, 13, 12, 8), PumaHelper.DecodeString(831019919, 5, 6, 3) },
                { PumaHelper.DecodeString(831019915, 8, 12, 3), PumaHelper.DecodeString(831019922, 9, 10, 1) },
                { PumaHelper.DecodeString(831019934, 11, 4, 1), PumaHelper.DecodeString(831020000, 7, 12, 3) },
                { PumaHelper.DecodeString(831020014, 11, 6, 1), PumaHelper.DecodeString(831020021, 3, 0, 3) },
                { PumaHelper.DecodeString(831020017, 1, 3, 3), PumaHelper.DecodeString(831020027, 14, 14, 1) },
                { PumaHelper.DecodeString(831019970, 12, 0, 4), PumaHelper.DecodeString(831019982, 10, 6, 2) },
                { PumaHelper.DecodeString(831019978, 6, 12, 2), PumaHelper.DecodeString(831019991, 9, 10, 7) },
                { PumaHelper.DecodeString(831019996, 11, 1, 0), PumaHelper.DecodeString(831019814, 14, 11, 6) },
                { PumaHelper.DecodeString(831019817, 12, 5, 5), PumaHelper.DecodeString(831019829, 5, 9, 1) },
                { PumaHelper.DecodeString(831019829, 8, 10, 5), PumaHelper.DecodeString(831019838, 15, 3, 6) },
                { PumaHelper.DecodeString(831019781, 4, 10, 1), PumaHelper.DecodeString(831019787, 11, 12, 7) },
                { PumaHelper.DecodeString(831019789, 13, 0, 5), PumaHelper.DecodeString(831019801, 1, 0, 7) },
                { PumaHelper.DecodeString(831019794, 5, 2, 8), PumaHelper.DecodeString(831019878, 6, 7, 6) },
                { PumaHelper.DecodeString(831019876, 11, 2, 8), PumaHelper.DecodeString(831019889, 9, 2, 4) },
                { PumaHelper.DecodeString(831019893, 5, 6, 4), PumaHelper.DecodeString(831019843, 11, 2, 4) },
                { PumaHelper.DecodeString(831019845, 7, 7, 6), PumaHelper.DecodeString(831019853, 9, 5, 4) },
                { PumaHelper.DecodeString(831019861, 2, 15, 0), PumaHelper.DecodeString(831019867, 1, 1, 2) },
                { PumaHelper.DecodeString(831014051, 11, 10, 6), PumaHelper.DecodeString(831014056, 2, 0, 2) },
                { PumaHelper.DecodeString(831014069, 13, 2, 3), PumaHelper.DecodeString(831014079, 13, 4, 1) },
                { PumaHelper.DecodeString(831014074, 11, 10, 0), PumaHelper.DecodeString(831014020, 5, 6, 4) },
                { PumaHelper.DecodeString(831014031, 2, 1, 3), PumaHelper.DecodeString(831014045, 1, 9, 8) },
                { PumaHelper.DecodeString(831014036, 6, 11, 5), PumaHelper.DecodeString(831014112, 11, 3, 7) },
                { PumaHelper.DecodeString(831014119, 10, 9, 4), PumaHelper.DecodeString(831014134, 12, 14, 0) },
                { PumaHelper.DecodeString(831014134, 3, 3, 4), PumaHelper.DecodeString(831014142, 0, 13, 3) },
                { PumaHelper.DecodeString(831014137, 9, 10, 0), PumaHelper.DecodeString(831014081, 7, 14, 1) },
                { PumaHelper.DecodeString(831014089, 9, 13, 5), PumaHelper.DecodeString(831014098, 14, 15, 5) },
                { PumaHelper.DecodeString(831014107, 12, 9, 8), PumaHelper.DecodeString(831013927, 11, 11, 0) },
                { PumaHelper.DecodeString(831013921, 9, 2, 2), PumaHelper.DecodeString(831013922, 9, 3, 8) },
                { PumaHelper.DecodeString(831013939, 0, 14, 5), PumaHelper.DecodeString(831013945, 15, 2, 7) },
                { PumaHelper.DecodeString(831013947, 0, 1, 1), PumaHelper.DecodeString(831013891, 14, 8, 2) },
                { PumaHelper.DecodeString(831013893, 6, 15, 8), PumaHelper.DecodeString(831013908, 2, 1, 7) },
                { PumaHelper.DecodeString(831013916, 15, 12, 3), PumaHelper.DecodeString(831013986, 1, 0, 5) },
                { PumaHelper.DecodeString(831013985, 7, 7, 2), PumaHelper.DecodeString(831014003, 1, 6, 4) },
                { PumaHelper.DecodeString(831014005, 1, 15, 6), PumaHelper.DecodeString(831014015, 8, 6, 4) },
                { PumaHelper.DecodeString(831013967, 13, 9, 8), PumaHelper.DecodeString(831013961, 6, 13, 6) },
                { PumaHelper.DecodeString(831013964, 11, 14, 7), PumaHelper.DecodeString(831013971, 1, 5, 0) },
                { PumaHelper.DecodeString(831013976, 6, 7, 7), PumaHelper.DecodeString(831014309, 8, 9, 0) },
                { PumaHelper.DecodeString(831014306, 0, 15, 3), PumaHelper.DecodeString(831014330, 7, 8, 8) },
                { PumaHelper.DecodeString(831014331, 11, 14, 5), PumaHelper.DecodeString(831014274, 9, 12, 6) },
                { PumaHelper.DecodeString(831014276, 7, 13, 4), PumaHelper.DecodeString(831014284, 14, 5, 4) },
                { PumaHelper.DecodeString(831014288, 11, 9, 4), PumaHelper.DecodeString(831014290, 12, 5, 8) },
                { PumaHelper.DecodeString(831014374, 4, 5, 0), PumaHelper.DecodeString(831014381, 10, 10, 1) },
                { PumaHelper.DecodeString(831014368, 10, 9, 8), PumaHelper.DecodeString(831014396, 0, 8, 3) },
                { PumaHelper.DecodeString(831014399, 0, 6, 4), PumaHelper.DecodeString(831014350, 0, 10, 0) },
                { PumaHelper.DecodeString(831014338, 2, 2, 8), PumaHelper.DecodeString(831014354, 8, 10, 1) },
                { PumaHelper.DecodeString(831014363, 4, 8, 4), PumaHelper.DecodeString(831014181, 8, 12, 1) },
                { PumaHelper.DecodeString(831014176, 8, 3, 0), PumaHelper.DecodeString(831014188, 12, 3, 5) },
                { PumaHelper.DecodeString(831014196, 7, 0, 1), PumaHelper.DecodeString(831014201, 11, 14, 2) },
                { PumaHelper.DecodeString(831014144, 2, 7, 1), PumaHelper.DecodeString(831014164, 0, 13, 3) },
                { PumaHelper.DecodeString(831014171, 7, 11, 8), PumaHelper.DecodeString(831014161, 15, 9, 8) },
                { PumaHelper.DecodeString(831014244, 15, 11, 1), PumaHelper.DecodeString(831014253, 11, 6, 6) },
                { PumaHelper.DecodeString(831014262, 13, 1, 1), PumaHelper.DecodeString(831014267, 5, 7, 6) },
                { PumaHelper.DecodeString(831014267, 13, 4, 2), PumaHelper.DecodeString(831014222, 13, 8, 1) },
                { PumaHelper.DecodeString(831014222, 11, 7, 5), PumaHelper.DecodeString(831014227, 14, 5, 2) },
                { PumaHelper.DecodeString(831014236, 1, 3, 1), PumaHelper.DecodeString(831014566, 3, 1, 5) },
                { PumaHelper.DecodeString(831014575, 1, 9, 0), PumaHelper.DecodeString(831014576, 7, 13, 5) },
                { PumaHelper.DecodeString(831014581, 8, 12, 4), PumaHelper.DecodeString(831014529, 0, 13, 5) },
                { PumaHelper.DecodeString(831014535, 7, 13, 7), PumaHelper.DecodeString(831014559, 1, 3, 8) },
                { PumaHelper.DecodeString(831014550, 11, 9, 5), PumaHelper.DecodeString(831014553, 5, 3, 1) },
                { PumaHelper.DecodeString(831014629, 14, 1, 1), PumaHelper.DecodeString(831014632, 8, 9, 3) },
                { PumaHelper.DecodeString(831014646, 8, 10, 1), PumaHelper.DecodeString(831014650, 10, 4, 0) },
                { PumaHelper.DecodeString(831014606, 10, 6, 8), PumaHelper.DecodeString(831014607, 11, 5, 3) },
                { PumaHelper.DecodeString(831014607, 0, 10, 7), PumaHelper.DecodeString(831014619, 7, 7, 5) },
                { PumaHelper.DecodeString(831014622, 3, 0, 4), PumaHelper.DecodeString(831014433, 0, 7, 0) },
                { PumaHelper.DecodeString(831014441, 15, 11, 4), PumaHelper.DecodeString(831014451, 8, 8, 3) },
                { PumaHelper.DecodeString(831014458, 1, 0, 6), PumaHelper.DecodeString(831014403, 6, 8, 1) },
                { PumaHelper.DecodeString(831014415, 12, 12, 1), PumaHelper.DecodeString(831014419, 1, 7, 4) },
                { PumaHelper.DecodeString(831014420, 2, 0, 7), PumaHelper.DecodeString(831014427, 5, 4, 2) },
                { PumaHelper.DecodeString(831014496, 8, 7, 5), PumaHelper.DecodeString(831014511, 13, 4, 5) },
                { PumaHelper.DecodeString(831014514, 2, 7, 4), PumaHelper.DecodeString(831014526, 8, 11, 1) },
                { PumaHelper.DecodeString(831014527, 8, 2, 4), PumaHelper.DecodeString(831014471, 11, 9, 7) },
                { PumaHelper.DecodeString(831014478, 9, 9, 2), PumaHelper.DecodeString(831014484, 6, 10, 1) },
                { PumaHelper.DecodeString(831014487, 0, 2, 6), PumaHelper.DecodeString(831014819, 3, 14, 5) },
                { PumaHelper.DecodeString(831014822, 4, 9, 4), PumaHelper.DecodeString(831014828, 12, 15, 4) },
                { PumaHelper.DecodeString(831014836, 1, 4, 0), PumaHelper.DecodeString(831014844, 9, 3, 6) },
                { PumaHelper.DecodeString(831014790, 0, 4, 0), PumaHelper.DecodeString(831014796, 15, 8, 0) },
                { PumaHelper.DecodeString(831014794, 15, 7, 2), PumaHelper.DecodeString(831014812, 14, 12, 3) },
                { PumaHelper.DecodeString(831014813, 7, 1, 6), PumaHelper.DecodeString(831014888, 15, 13, 6) },
                { PumaHelper.DecodeString(831014891, 15, 15, 1), PumaHelper.DecodeString(831014903, 11, 4, 5) },
                { PumaHelper.DecodeString(831014910, 1, 12, 0), PumaHelper.DecodeString(831014852, 12, 9, 1) },
                { PumaHelper.DecodeString(831014851, 10, 15, 2), PumaHelper.DecodeString(831014868, 1, 5, 3) },
                { PumaHelper.DecodeString(831014864, 9, 0, 3), PumaHelper.DecodeString(831014691, 4, 4, 5) },
                { PumaHelper.DecodeString(831014689, 0, 5, 3), PumaHelper.DecodeString(831014703, 12, 5, 7) },
                { PumaHelper.DecodeString(831014707, 5, 2, 7), PumaHelper.DecodeString(831018457, 8, 10, 4) },
                { PumaHelper.DecodeString(831014716, 7, 5, 2), PumaHelper.DecodeString(831018453, 0, 14, 8) },
                { PumaHelper.DecodeString(831014719, 2, 3, 6), PumaHelper.DecodeString(831018458, 1, 4, 7) },
                { PumaHelper.DecodeString(831014660, 4, 5, 7), PumaHelper.DecodeString(831018459, 5, 6, 6) }
            };

            // A single whole-word entry; a word whose text equals the key takes its characters
            // from the value, with the coordinate cursor still advanced by the full word length.
            bbox = new Dictionary<string, string>()
            {
                { PumaHelper.DecodeString(831017871, 9, 0, 1), PumaHelper.DecodeString(831017864, 3, 7, 0) }
            };
        }
    }
}
