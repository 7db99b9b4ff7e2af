/*
 * Holds the summary properties of a DWG file. Free-form comment lines and extra name-value pairs
 * are kept in separate collections.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Represents A DWG file property information.
    /// </summary>
    [Serializable()]
    public class DWGProps
    {
        public string Title;

        public string Subject;

        public string Author;

        public string Keywords;

        public List<string> Comments;

        public string HyperlinkBase;

        public DateTime DateOfCreation;

        public DateTime DateOfLastChange;

        public string SavedBy;

        public string RevisionNumber;

        public TimeSpan TotalEditingTime;

        public SortedList<string, string> Other;

        internal string rawText;

        ///<summary>
        ///Constructs new DWGProps.
        ///</summary>
        internal DWGProps()
        {
            // Text fields start as empty strings and the collections start as empty lists, so
            // readers need no null checks. The dates and the editing time keep their default
            // values.
            Title = "";
            Subject = "";
            Author = "";
            Keywords = "";
            HyperlinkBase = "";
            SavedBy = "";
            RevisionNumber = "";
            Other = new SortedList<string, string>();
            Comments = new List<string>();
        }

        /// <summary>
        /// Clears summary information.
        /// </summary>
        internal void ClearComments()
        {
            // Only the comments and the extra pairs are cleared; title, author and the other text
            // fields keep their values.
            Other.Clear();
            Comments.Clear();
        }

        /// <summary>
        /// Appends rather than replaces. It splits on ^M^J or ^m^j sequences and on CRLF, and keeps
        /// empty pieces, so "a^M^Jb\r\n" adds "a", "b" and "". A null comment throws
        /// NullReferenceException.
        /// </summary>
        internal void AddCommentLines(string comment)
        {
            string[] separators = { "^M^J", "^m^j", "\r\n" };
            string[] commentlines = comment.Split(separators, StringSplitOptions.None);

            foreach (string cs in commentlines) 
            {
                Comments.Add(cs);
            }
        }
    }
}
