/*
 * Merges several page files into one output document. CreateDocument sets the destination and
 * empty shared state, each AddPage reads one page and folds it into the shared body, and
 * CloseDocument joins the header, the rebuilt entry table and the body and writes the file. The
 * first page supplies the header and the starting numbered entry table. Each later page has its
 * header and several groups cut out, and its entries are matched against the shared table. Its
 * numbered references are rewritten to the shared numbers before it is appended. Groups are found
 * by counting nesting depth from a marker, and the shared table keeps its keys numbered 0 to
 * Count-1.
 */
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Definitions.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Welsavex.OCR.RtfHandler
{
    /// <summary>
    /// One instance builds one output at a time. CreateDocument must come first, since ProcessPage
    /// adds to the Entries table it creates. Any number of AddPage calls follow, and CloseDocument
    /// writes whatever the state then holds.
    /// </summary>
    public class RtfWriter : IFileWriter
    {
        /// <summary>
        /// Text of the later page being merged. ProcessPage sets it before RemoveGroups and
        /// MergeEntries, which both read and rewrite this field instead of taking the text as an
        /// argument.
        /// </summary>
        private string pageContent;

        private int debug = 0;

        /// <summary>
        /// Shared across all calls: Destination, the first page's Header, the running Body and the
        /// shared numbered Entries table.
        /// </summary>
        private StringHelpers.FileHelpers.DocumentState state = new StringHelpers.FileHelpers.DocumentState();

        /// <summary>
        /// Bit flags for diagnostics. Only the value 16 is tested, in CloseDocument.
        /// </summary>
        public int Debug
        {
            get
            {
                return this.debug;
            }
            set
            {
                this.debug = value;
            }
        }

        public void CreateDocument(string destination)
        {
            // Calling this again assigns a new Entries dictionary and resets Body, so entries and
            // pages gathered before are dropped. Header is not cleared here; it is replaced only
            // when ProcessPage next takes the first-page branch.
            this.state.Destination = destination;
            this.state.Entries = new Dictionary<int, string>();
            this.state.Body = StringDecoder.DecodeString(3, 965071279, null);
        }

        public void AddPage(string source)
        {
            // If the check on source fails, the page is skipped without any error, so it leaves no
            // trace in the output.
            if (!StringHelpers.FileHelpers.FileExists<string>(source, 688, 'ʡ'))
            {
                return;
            }
            this.ProcessPage(source);
        }

        private void ProcessPage(string source)
        {
            // The page is read whole into one string, and every later step edits only this string,
            // never the file.
            string content = StringDecoder.TextFileOps.ReadTextFile<Encoding, string>(source, StringHelpers.FileHelpers.GetDefaultEncoding('̞', 860), 572, 608);
            // A non-empty Body means a page was already taken in, so this branch handles every
            // page after the first. The else branch runs once and sets the header and the shared
            // entry table that later pages are merged into.
            if (StringHelpers.FileHelpers.GetLength<string>(this.state.Body, 421, 426) > 0)
            {
                // The separator text is appended to Body before this page's content, so it ends up
                // between the previous page and this one.
                this.state.Body = StringHelpers.FileHelpers.ConcatStrings<string, string>(this.state.Body, StringDecoder.DecodeString(8, 965071271, null), 647, 645);
                // A later page's header is cut from its content and discarded, so only the first
                // page's header reaches the output.
                string header = ExtractHeader(content);
                if (StringHelpers.AreStringsEqual<string, string>(header, string.Empty, 455, 'Ǿ'))
                {
                    content = StringHelpers.ReplaceText<string, string, string>(content, header, StringDecoder.DecodeString(6, 965071274, null), 391, 'Ɲ');
                }
                Dictionary<int, string> entries = new Dictionary<int, string>();
                // Entries go into a table local to this page and are numbered from 0 again, so
                // their numbers can clash with the shared table; MergeEntries resolves that.
                // Parsing must come before the entry group is cut out below, because ParseEntries
                // finds it through the same group search.
                this.ParseEntries(content, entries);
                string table = ExtractEntryGroup(content);
                if (StringHelpers.AreStringsEqual<string, string>(table, string.Empty, 950, 'Ώ'))
                {
                    content = content.Replace(table, StringDecoder.DecodeString(1, 965071277, null));
                }
                // Drops this page's last '}' so it joins the body as inner content. CloseDocument
                // appends, once, the decoded text that ExtractGroup counts as closing. If content
                // holds no '}', LastIndexOf gives -1 and Remove throws
                // ArgumentOutOfRangeException.
                content = content.Remove(content.LastIndexOf('}'), 1);
                this.pageContent = content;
                // pageContent must be set before RemoveGroups and MergeEntries run, so that
                // references are rewritten in the text that is appended. Body grows only after the
                // page is fully edited.
                this.RemoveGroups();
                this.MergeEntries(entries);
                this.state.Body = this.state.Body + this.pageContent;
            }
            else
            {
                // The first page's header is kept in Header. CloseDocument writes it as the head of
                // the output, ahead of the rebuilt entry table.
                this.state.Header = ExtractHeader(content);
                if (StringHelpers.AreStringsEqual<string, string>(this.state.Header, string.Empty, 762, '˃'))
                {
                    content = StringHelpers.ReplaceText<string, string, string>(content, this.state.Header, StringDecoder.DecodeString(8, 965071268, null), 704, '˚');
                }
                // For the first page, entries go straight into the shared table, so its numbers 0,
                // 1, 2 and so on become the numbering that later pages are mapped onto.
                this.ParseEntries(content, this.state.Entries);
                string group = ExtractEntryGroup(content);
                if (StringHelpers.AreStringsEqual<string, string>(group, string.Empty, 895, '͆'))
                {
                    content = StringHelpers.ReplaceText<string, string, string>(content, group, StringDecoder.DecodeString(3, 965071279, null), 69, '_');
                }
                // This auxiliary group is cut only from the first page; later pages lose other
                // groups in RemoveGroups.
                group = ExtractAuxiliaryGroup(content);
                if (StringHelpers.AreStringsEqual<string, string>(group, string.Empty, 571, 'Ȃ'))
                {
                    content = StringHelpers.ReplaceText<string, string, string>(content, group, StringDecoder.DecodeString(7, 965071275, null), 804, '̾');
                }
                // As for later pages, the last '}' is located and one character is removed there,
                // so the closing text that CloseDocument appends ends the whole body.
                content = StringDecoder.TextFileOps.RemoveText<string>(content, StringHelpers.FileHelpers.LastIndexOfChar<string>(content, '}', 201, 'Ö'), 1, 925, 'γ');
                this.state.Body = content;
            }
        }

        public void CloseDocument()
        {
            try
            {
                // The output order is header, rebuilt entry table, a decoded joiner, all page
                // bodies, then the decoded closing text. BuildEntryTable runs here so that entries
                // added by every page are included.
                string text = StringHelpers.FileHelpers.JoinStrings(new string[5]
                {
                    this.state.Header,
                    this.BuildEntryTable(),
                    StringDecoder.DecodeString(2, 965071294, null),
                    this.state.Body,
                    StringDecoder.DecodeString(3, 965071251, null)
                }, 276, 294);
                StringDecoder.WriteTextFile<Encoding, string, string>(this.state.Destination, text, StringHelpers.FileHelpers.GetDefaultEncoding('ϑ', 915), 'y', 92);
            }
            catch (Exception ex)
            {
                // Any failure in building or writing is passed on to the caller, and no file may
                // be produced. The stack trace is printed only when bit 16 of Debug is set.
                if ((this.Debug & 16) > 0)
                {
                    Console.WriteLine(ex.StackTrace);
                }
                throw;
            }
        }

        private void RemoveGroups()
        {
            // Each group is searched for in the text as edited by the steps before it. A group
            // inside one removed earlier is gone before its own search, so changing the order
            // changes what is cut.
            string group = ExtractFirstGroup(StringHelpers.FileHelpers.ToText<object>(this.pageContent, 223, 233));
            if (StringHelpers.AreStringsEqual<string, string>(group, string.Empty, 617, 'ɐ'))
            {
                this.pageContent = StringHelpers.ReplaceText<string, string, string>(this.pageContent, group, StringDecoder.DecodeString(1, 965071277, null), 225, 'û');
            }
            group = ExtractEntryGroup(StringHelpers.FileHelpers.ToText<object>(this.pageContent, 216, 238));
            if (StringHelpers.AreStringsEqual<string, string>(group, string.Empty, 479, 'Ǧ'))
            {
                this.pageContent = StringHelpers.ReplaceText<string, string, string>(this.pageContent, group, StringDecoder.DecodeString(0, 965071276, null), 493, 'Ƿ');
            }
            group = ExtractSecondGroup(StringHelpers.FileHelpers.ToText<object>(this.pageContent, 325, 371));
            if (StringHelpers.AreStringsEqual<string, string>(group, string.Empty, 1009, 'ψ'))
            {
                this.pageContent = StringHelpers.ReplaceText<string, string, string>(this.pageContent, group, StringDecoder.DecodeString(0, 965071276, null), 5, '\u001F');
            }
            group = ExtractThirdGroup(StringHelpers.FileHelpers.ToText<object>(this.pageContent, 591, 633));
            if (StringHelpers.AreStringsEqual<string, string>(group, string.Empty, 445, 'Ƅ'))
            {
                this.pageContent = this.pageContent.Replace(group, StringDecoder.DecodeString(3, 965071279, null));
            }
            group = ExtractFourthGroup(this.pageContent.ToString());
            if (group != string.Empty)
            {
                this.pageContent = this.pageContent.Replace(group, StringDecoder.DecodeString(5, 965071273, null));
            }
        }

        /// <summary>
        /// Gives each page entry a number in the shared table and rewrites the page's references to
        /// match. Example: the shared table holds 0, 1 and 2. A page entry 1 with new text gets 3,
        /// and references to 1 in pageContent become 3. A page entry 0 whose text equals shared
        /// entry 2 is remapped to 2 without adding anything.
        /// </summary>
        private void MergeEntries(Dictionary<int, string> pageEntries)
        {
            foreach (KeyValuePair<int, string> current in pageEntries)
            {
                // An entry whose number and text both match the shared table keeps its number, and
                // no rewrite is needed. A number the shared table lacks matches nothing.
                if (this.state.Entries.ContainsKey(current.Key) && StringHelpers.AreStringsEqual<string, string>(this.state.Entries[current.Key], current.Value, 858, '͠'))
                {
                    continue;
                }
                if (!this.state.Entries.ContainsValue(current.Value))
                {
                    // Count is a free key because the shared keys stay 0 to Count-1. ParseEntries
                    // numbers from 0 with no gaps, and each addition here takes the next number,
                    // so Add does not throw on a duplicate key.
                    int index = this.state.Entries.Count;
                    // The entry's own text is rewritten as well: its numbered prefix for the old
                    // key is swapped for one carrying the new key, so the table entry agrees with
                    // the rewritten references.
                    string value = StringHelpers.ReplaceText<string, string, string>(current.Value, StringDecoder.TextFileOps.ConcatText<object, object>(StringDecoder.DecodeString(6, 965071338, null), (object)current.Key, 328, 338), StringDecoder.TextFileOps.ConcatText<object, object>(StringDecoder.DecodeString(3, 965071343, null), (object)index, 617, 627), 1004, '϶');
                    this.state.Entries.Add(index, value);
                    this.RemapEntry(current.Key, index);
                }
                else
                {
                    // If several shared entries share the same text, the first one enumerated
                    // wins.
                    foreach (KeyValuePair<int, string> existing in this.state.Entries)
                    {
                        if (StringHelpers.AreStringsEqual<string, string>(existing.Value, current.Value, 776, '̲'))
                        {
                            this.RemapEntry(current.Key, existing.Key);
                            break;
                        }
                    }
                }
            }
            // The marks RemapEntry left on the rewritten references are dropped once all are done.
            this.pageContent = this.pageContent.Replace("\0", string.Empty);
        }

        /// <summary>
        /// Starts from a decoded opening and appends each shared entry's text in dictionary
        /// enumeration order. No closing is added here; CloseDocument supplies what follows.
        /// </summary>
        private string BuildEntryTable()
        {
            string text = string.Empty;
            text = StringDecoder.DecodeString(1, 965071339, null);
            foreach (KeyValuePair<int, string> keyValuePair in this.state.Entries)
            {
                text = StringHelpers.FileHelpers.ConcatStrings<string, string>(text, keyValuePair.Value, 201, 203);
            }
            return text;
        }

        private void RemapEntry(int oldIndex, int newIndex)
        {
            string value = StringDecoder.TextFileOps.ConcatText<object, object>(StringDecoder.DecodeString(8, 965071350, null), (object)oldIndex, 1000, 1010);
            // The "\0" sits between the decoded prefix and the new number. The replacement goes
            // through a lambda so value2 is inserted literally; a plain replacement string would
            // treat any $ in it as a group reference.
            string value2 = StringDecoder.TextFileOps.ConcatText<object, object>(StringDecoder.DecodeString(6, 965071352, null) + "\0", (object)newIndex, 967, 989);
            // The replace takes a reference only where its number ends, so 1 does not rewrite 10,
            // and the new reference carries a mark until MergeEntries ends, so a later remap of
            // its number does not rewrite it again.
            this.pageContent = Regex.Replace(this.pageContent, Regex.Escape(value) + "(?![0-9])", m => value2);
        }

        /// <summary>
        /// Splits the entry group into consecutive numbered entries. Example: the group is 50
        /// characters long, entry 0 starts at 10 and entry 1 at 25. Entry 0 is 10 to 24, and entry
        /// 1 runs to 48 because no entry 2 exists. start then becomes 49, the search for entry 2
        /// fails, and the method returns.
        /// </summary>
        private void ParseEntries(string content, Dictionary<int, string> entries)
        {
            string group = ExtractEntryGroup(content);
            int num = 0;
            // The first search starts past the length of the group marker, skipping the marker
            // text at the group's start.
            int start = StringHelpers.FileHelpers.GetLength<string>(StringDecoder.DecodeString(0, 965071338, null), 124, 115);
            int index = 0;
            int next = 0;
            while (start < group.Length)
            {
                index = StringDecoder.SubstringSearch.FindSubstring<string, string>(group, StringDecoder.TextFileOps.ConcatText<object, object>(StringDecoder.DecodeString(1, 965071341, null), (object)num, 286, 260), start, 'Ȇ', 522);
                if (index == -1)
                {
                    return;
                }
                // An entry ends where the next-numbered entry begins. The last one ends one
                // character before the group's end, so the group's final character is left out.
                next = StringDecoder.SubstringSearch.FindSubstring<string, string>(group, StringDecoder.TextFileOps.ConcatText<object, object>(StringDecoder.DecodeString(4, 965071336, null), (object)(num + 1), 154, 128), index, 'ü', 240);
                if (next == -1)
                {
                    next = StringHelpers.FileHelpers.GetLength<string>(group, 489, 486) - 1;
                }
                // Entries are keyed by position from 0. If number n is not found, the scan stops,
                // and any entries after it are not read.
                entries.Add(num, group.Substring(index, next - index));
                start = next;
                num++;
            }
        }

        /// <summary>
        /// These wrappers differ only in the decoded marker handed to ExtractGroup.
        /// ExtractEntryGroup's marker is the same decoded text whose length ParseEntries skips.
        /// </summary>
        private static string ExtractAuxiliaryGroup(string content)
        {
            return ExtractGroup(content, StringDecoder.DecodeString(3, 965071352, null));
        }

        private static string ExtractEntryGroup(string content)
        {
            return ExtractGroup(content, StringDecoder.DecodeString(0, 965071338, null));
        }

        private static string ExtractFirstGroup(string content)
        {
            return ExtractGroup(content, StringDecoder.DecodeString(7, 965071308, null));
        }

        private static string ExtractSecondGroup(string content)
        {
            return ExtractGroup(content, StringDecoder.DecodeString(1, 965071321, null));
        }

        private static string ExtractThirdGroup(string content)
        {
            return ExtractGroup(content, StringDecoder.DecodeString(4, 965071147, null));
        }

        private static string ExtractFourthGroup(string content)
        {
            return ExtractGroup(content, StringDecoder.DecodeString(4, 965071163, null));
        }

        /// <summary>
        /// Returns the text before the first character that brings depth to 2, or the whole content
        /// if depth never reaches 2. Example: for opening, text, opening, the result is the first
        /// opening plus the text.
        /// </summary>
        private static string ExtractHeader(string content)
        {
            string text = string.Empty;
            int depth = 0;
            char[] chars = StringHelpers.ConvertToCharArray<string>(content, 203, 225);
            for (int i = 0; i < content.Length; i++)
            {
                // The depth check follows both updates, so the character that raises depth to 2 is
                // not included in the result.
                if (chars[i] == StringHelpers.ParseChar<string>(StringDecoder.DecodeString(2, 965071112, null), 743, 717))
                {
                    depth++;
                }
                if (chars[i] == StringHelpers.ParseChar<string>(StringDecoder.DecodeString(4, 965071252, null), 390, 428))
                {
                    depth--;
                }
                if (depth == 2)
                {
                    return text;
                }
                text = StringHelpers.FileHelpers.ConcatStrings<string, string>(text, chars[i].ToString(), 988, 990);
            }
            return text;
        }

        /// <summary>
        /// The scan starts at the first occurrence of the marker and returns text through the
        /// character that brings depth back to 0. If the group never closes, everything to the end
        /// is returned.
        /// </summary>
        private static string ExtractGroup(string content, string marker)
        {
            string text = string.Empty;
            int index = StringDecoder.IndexOfText<string, string>(content, marker, 'ˤ', '˝');
            char[] chars = StringHelpers.ConvertToCharArray<string>(content, 796, 822);
            try
            {
                // When the marker is absent, a fixed decoded string is returned instead of any
                // part of content.
                if (index < 0)
                {
                    // RemoveGroups uses this same decoded text as a replacement.
                    return StringDecoder.DecodeString(0, 965071276, null);
                }
                int depth = 0;
                // The scan starts at the marker itself. Unless the marker's first character is the
                // opening one, depth stays 0 after that character and only it is returned.
                for (int i = index; i < chars.Length; i++)
                {
                    text = StringHelpers.FileHelpers.ConcatStrings<string, string>(text, chars[i].ToString(), 761, 763);
                    if (chars[i] == StringHelpers.ParseChar<string>(StringDecoder.DecodeString(5, 965071119, null), 822, 796))
                    {
                        depth++;
                    }
                    if (chars[i] == StringHelpers.ParseChar<string>(StringDecoder.DecodeString(3, 965071251, null), 796, 822))
                    {
                        depth--;
                    }
                    if (depth == 0)
                    {
                        return text;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return text;
        }
    }
}
