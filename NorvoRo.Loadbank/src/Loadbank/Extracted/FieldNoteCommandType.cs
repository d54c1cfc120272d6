/*
 * Field note record for a command exchange. ParseByteData reads a 4-byte response code and, when
 * it is non-negative, the note ID, timestamp, event ID and the remaining bytes as text. ToBytes
 * writes the ID, timestamp, event ID, ASCII text and a trailing zero byte, without a response
 * code. NoteDate converts the seconds-since-1970 timestamp to and from DateTime, dropping any
 * sub-second part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorvoRo.Loadbank.Extracted
{
    public class FieldNoteCommandType
    {
        public DateTime NoteDate
        {
            get { return ByteManip.ConvertToNET(timestamp); }
            set { timestamp = ByteManip.ConvertFromNET(value)[0]; }
        }

        /// <summary>
        /// ID of this particular field note for retrieval and deleting and updating.
        /// </summary>
        public Int32 FieldNoteID = -1;

        /// <summary>
        /// Timestamp of the field note in seconds since 1970.
        /// </summary>
        public uint timestamp = 0; 
        
        /// <summary>
        /// Event ID associated with the note.
        /// </summary>
        public Int32 EventID = BitConverter.ToInt32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0);
        
        /// <summary>
        /// The field note text.
        /// </summary>
        public string Note = "";

        public FieldNoteCommandType()
        {
        }

        public FieldNoteCommandType(DateTime dtNoteDate, Int32 EventID, string Note)
        {
            this.NoteDate = dtNoteDate;
            this.EventID = EventID;
            this.Note = Note;
        }


        public FieldNoteCommandType(UInt32 uiTimestamp, Int32 EventID, string Note)
        {
            timestamp = uiTimestamp;
            this.EventID = EventID;
            this.Note = Note;
        }

        private void ClearNote()
        {
            // Four 0xFF bytes read as -1, so clearing sets both IDs to -1.
            FieldNoteID = BitConverter.ToInt32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0);
            this.timestamp = 0;
            this.EventID = BitConverter.ToInt32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0);
            this.Note = "";
        }

        public bool ParseByteData(byte[] data, int startingIDX)
        {
            bool bParsedNote = false; 

            ClearNote();

            // Needs at least the 4-byte response code; a negative code still returns true, with
            // the cleared defaults kept.
            if ( data.Length >= startingIDX + 4 )
            {
                int idx = startingIDX;

                Int32 Response = BitConverter.ToInt32(data, idx);
                idx += 4;

                if (Response >= 0)
                {
                    // The 12 fixed bytes after the code must be present; otherwise the method
                    // returns false with the cleared values in place.
                    if (data.Length < idx + 12)
                        return false;

                    FieldNoteID = BitConverter.ToInt32(data, idx);
                    idx += 4;

                    timestamp = BitConverter.ToUInt32(data, idx);
                    idx += 4;

                    this.EventID = BitConverter.ToInt32(data, idx);
                    idx += 4;

                    // The note takes every remaining byte and ends at the first zero byte, e.g.
                    // bytes 'A','B',0,'C' give "AB".
                    int NoteLen = data.Length - idx;

                    this.Note = ByteManip.ByteArrayToChoppedString(data, idx, NoteLen);
                    idx += NoteLen;
                }

                bParsedNote = true; 
            }

            return bParsedNote;
        }

        public byte[] ToBytes()
        {
            List<byte> bData = new List<byte>();

            bool UsingHugeVersionEndBit = true;

            bData.AddRange(BitConverter.GetBytes(this.FieldNoteID));

            bData.AddRange(BitConverter.GetBytes(timestamp));

            bData.AddRange(BitConverter.GetBytes(this.EventID));

            bData.AddRange(Encoding.ASCII.GetBytes(this.Note));

            // Appends a zero byte after the text, so a 3-character note gives 4 + 4 + 4 + 3 + 1 =
            // 16 bytes.
            if (UsingHugeVersionEndBit)
                bData.Add(0x0);

            return bData.ToArray();
        }
    }
}
