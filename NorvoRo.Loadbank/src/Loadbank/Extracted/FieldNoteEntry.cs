/*
 * Field note with two serial forms: a binary record of a seconds-since-1970 date, a signed event
 * ID, a 4-byte note length and ASCII text, and a tab-separated line of formatted date, event ID
 * (blank when -1) and note. ParseByteData and ParseASCIIData return how many bytes or characters
 * they consumed, or 0 on failure, so callers can step through a buffer that holds several entries.
 * The date is kept as whole seconds in notedate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorvoRo.Loadbank.Extracted
{
    public class FieldNoteEntry
    {
        /// <summary>
        /// Used by ToASCII; ParseASCIIData reads the date with DateTime.TryParse under the current
        /// culture, not with this exact format.
        /// </summary>
        public const string RxDateFormat = "MMM dd, yy HH:mm:ss";

        public const int NumASCIIPieces = 3;

        /// <summary>
        /// DateTime of the field note.
        /// </summary>
        public DateTime NoteDate
        {
            get { return ByteManip.ConvertToNET(notedate); }
            set { notedate = ByteManip.ConvertFromNET(value)[0]; }
        }

        public uint notedate = 0;

        /// <summary>
        /// Event ID associated with the note.
        /// </summary>
        public Int32 EventID = BitConverter.ToInt32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0);

        /// <summary>
        /// The field note text.
        /// </summary>
        public string Note = "";

        /// <summary>
        /// Size of the structure.
        /// </summary>
        public int Size
        {
            // 12 header bytes plus one byte per note character, e.g. 17 for a 5-character note,
            // matching the ToBytes length.
            get { return 12 + Note.Length; }
        }
        public FieldNoteEntry()
        {
        }

        public FieldNoteEntry(DateTime dt, Int32 EventID, string Note)
        {
            NoteDate = dt;
            this.EventID = EventID;
            this.Note = Note;
        }

        public FieldNoteEntry(UInt32 SecondsFromEpoch, Int32 EventID, string Note)
            : this(ByteManip.ConvertToNET(SecondsFromEpoch), EventID, Note)
        {
            
        }

        /// <summary>
        /// The unsigned event ID is cast unchecked, so 0xFFFFFFFF becomes -1.
        /// </summary>
        public FieldNoteEntry(UInt32 SecondsFromEpoch, UInt32 EventID, string Note)
            : this(ByteManip.ConvertToNET(SecondsFromEpoch), (Int32)EventID, Note)
        {

        }

        public int MinimumSize
        {
            get
            {
                return 12;
            }
        }

        private void ResetFieldNote()
        {
            // Resets the date to zero seconds since 1970 and the event ID to -1, which ToASCII
            // prints as blank.
            NoteDate = new DateTime(1970, 1, 1);
            EventID = -1;
            Note = "";
        }

        public int ParseByteData(byte[] data, int startingIDX)
        {
            int parsedAmount = 0;

            // Needs the 12-byte header, and the stated note length must also fit in the buffer;
            // otherwise 0 is returned, though the header fields have already been overwritten.
            if (data.Length >= startingIDX + 12)
            {
                int idx = startingIDX;

                notedate = BitConverter.ToUInt32(data, idx);
                idx += 4;

                EventID = BitConverter.ToInt32(data, idx);
                idx += 4;

                uint NoteLen = BitConverter.ToUInt32(data, idx);
                idx += 4;

                if (data.Length >= idx + NoteLen)
                {
                    Note = Encoding.ASCII.GetString(data, idx, (int)NoteLen);
                    idx += (int)NoteLen;

                    // Consumed count, e.g. 12 + 5 = 17 for a 5-byte note.
                    parsedAmount = idx - startingIDX;
                }
            }

            return parsedAmount;
        }

        public int ParseASCIIData(string data, int startingIDX)
        {
            int parsedAmount = 0;

            // Fewer than 21 characters from startingIDX returns 0 without resetting the fields.
            if (data.Length >= startingIDX + 21)
            {
                ResetFieldNote();

                // Only the text up to the first newline is parsed, and the newline is not counted
                // in the returned length, so a caller stepping through several lines must skip it.
                string lineToParse = data.Substring(startingIDX).Split('\n')[0];

                // Splitting into at most three pieces keeps any tabs inside the note text.
                string[] DataSplit = lineToParse.Split("\t".ToCharArray(), NumASCIIPieces);

                if (DataSplit.Length == NumASCIIPieces)
                {
                    DateTime dtTmpNoteDate;
                    bool dateParsed = DateTime.TryParse(DataSplit[0], out dtTmpNoteDate);
                    if (dateParsed)
                        NoteDate = dtTmpNoteDate;

                    // An unparseable event ID makes TryParse write 0, not -1; an empty one keeps
                    // -1.
                    if (!string.IsNullOrEmpty(DataSplit[1]))
                        Int32.TryParse(DataSplit[1], out EventID);

                    // Surrounding double quotes are stripped from the note.
                    if (!string.IsNullOrEmpty(DataSplit[2]))
                        Note = DataSplit[2].TrimStart('"').TrimEnd('"');

                    // Only a parsed date counts as success; a failed date returns 0 even though
                    // the ID and note may already have been updated.
                    if (dateParsed)
                        parsedAmount = lineToParse.Length;
                }
            }

            return parsedAmount;
        }


        /// <summary>
        /// Converts this object to Byte Array format.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> bData = new List<byte>();

            bData.AddRange(BitConverter.GetBytes(notedate));
            bData.AddRange(BitConverter.GetBytes(EventID));

            bData.AddRange(BitConverter.GetBytes((uint)Note.Length));
            bData.AddRange(Encoding.ASCII.GetBytes(Note));

            return bData.ToArray();
        }

        /// <summary>
        /// Converts this object to a tab-delimited Text readable ASCII format.
        /// </summary>
        public string ToASCII()
        {
            string ASCIIReadable = "";

            const string ASCIIFormat = "{0}\t{1}\t{2}";

            string NoteDateDTS = this.NoteDate.ToString(RxDateFormat);

            string EventTxt = (this.EventID != -1 ? this.EventID.ToString() : "");

            ASCIIReadable = String.Format(ASCIIFormat, NoteDateDTS, EventTxt, this.Note);

            return ASCIIReadable;
        }

        public override string ToString()
        {
            return ToASCII();
        }
    }
}
