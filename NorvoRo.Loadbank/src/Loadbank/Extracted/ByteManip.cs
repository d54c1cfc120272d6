using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;

namespace NorvoRo.Loadbank.Extracted
{
    public static class ByteManip
    {
        /// <summary>
        /// Generates an instance of T with a PARAMETERLESS CONSTRUCTOR and in which the type is a standard specified using StructLayoutAttribute.
        /// </summary>
        /// <typeparam name="T">Class or Structure</typeparam>
        /// <returns>Populated structure of T or Null if the structure failed generation</returns>
        private static T GetInstance<T>()
        {
            T instance = default(T);

            Type type = typeof(T);

            ConstructorInfo ctr = type.GetConstructor(new Type[] { });

            if (ctr != null)
                instance = (T)ctr.Invoke(new object[] { });

            return instance;
        }

        public static T GetStructureFromBytes<T>(byte[] data)
        {
            return GetStructureFromBytes<T>(data, 0);
        }
        /// <summary>
        /// Gets an Instance of T with populated values from the Byte Data Provided.
        /// </summary>
        /// <typeparam name="T">Class or Structure</typeparam>
        /// <param name="data">Data to fill Structure</param>
        /// <returns>An Instance of T with pieces from DATA; or null if we failed to do so</returns>
        public static T GetStructureFromBytes<T>(byte[] data, int startIndex)
        {
            T instance = GetInstance<T>();

            if (instance != null && data.Length > startIndex && startIndex >= 0 && data.Length - startIndex >= Marshal.SizeOf(typeof(T)))
            {
                // Unmanaged buffer sized to the remaining bytes; an exception before FreeHGlobal
                // leaks it.
                IntPtr handle = Marshal.AllocHGlobal(data.Length - startIndex);

                Marshal.Copy(data, startIndex, handle, (data.Length - startIndex));

                instance = (T)Marshal.PtrToStructure(handle, typeof(T));

                Marshal.FreeHGlobal(handle);
            }

            return instance;
        }


        /// <summary>
        /// Gets a structure from bytes and returns whether the creation was a success.
        /// </summary>
        /// <typeparam name="T">Type of Structure</typeparam>
        /// <param name="data">Data Buffer</param>
        /// <param name="startIndex">Index within Data Buffer to attempt parse</param>
        /// <param name="Result">Resulting Instance</param>
        /// <returns>True if no failure; false otherwise</returns>
        public static bool GetStructureFromBytes<T>(byte[] data, int startIndex, out T Result)
        {
            bool success = false;

            Result = GetInstance<T>();

            if (Result != null && data.Length > startIndex && startIndex >= 0 && data.Length - startIndex >= Marshal.SizeOf(typeof(T)))
            {
                IntPtr handle = Marshal.AllocHGlobal(data.Length - startIndex);

                Marshal.Copy(data, startIndex, handle, (data.Length - startIndex));

                Result = (T)Marshal.PtrToStructure(handle, typeof(T));

                Marshal.FreeHGlobal(handle);

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Copies a StructureToPtr-compatible object into a byte array of its marshalled size.
        /// </summary>
        public static byte[] GetBytesFromStructure(object structure)
        {
            byte[] bData = new byte[] { };

            int rawsize = Marshal.SizeOf(structure);

            if (rawsize > 0)
            {
                bData = new byte[rawsize];

                IntPtr handle = Marshal.AllocHGlobal(rawsize);

                // false: the fresh unmanaged block holds no earlier structure whose contents need
                // freeing.
                Marshal.StructureToPtr(structure, handle, false);

                Marshal.Copy(handle, bData, 0, bData.Length);

                Marshal.FreeHGlobal(handle);
            }

            return bData;
        }

        public static bool MarshalEquals(object a, object b)
        {
            return object.Equals(a, b);
        }

        /// <summary>
        /// Returns [whole seconds since 1970, millisecond part]. The DateTime kind is ignored, and
        /// dates before 1970 do not fit a uint.
        /// </summary>
        public static uint[] ConvertFromNET(DateTime dt)
        {
            uint[] dConverted = new uint[2];

            TimeSpan ts = dt - new DateTime(1970, 1, 1);

            uint SecsFromEp = (uint)ts.TotalSeconds;
            uint Millis = (uint)ts.Milliseconds;

            dConverted[0] = SecsFromEp;
            dConverted[1] = Millis;

            return dConverted;
        }
        /// <summary>
        /// Epoch base has Unspecified kind, matching ConvertFromNET.
        /// </summary>
        public static DateTime ConvertToNET(uint SecondsFromEpoch, uint Milliseconds)
        {
            DateTime MSBase = new DateTime(1970, 1, 1);

            MSBase = MSBase.AddSeconds(SecondsFromEpoch);

            return MSBase.AddMilliseconds(Milliseconds);
        }

        public static DateTime ConvertToNET(uint SecondsFromEpoch)
        {
            return ConvertToNET(SecondsFromEpoch, 0);
        }

        /// <summary>
        /// Pads with zero bytes or truncates to exactly FixedSize bytes.
        /// </summary>
        public static byte[] StringToFixedSizeByteArray(string data, int FixedSize)
        {
            return StringToFixedSizeByteArray(data, FixedSize, false);
        }
        public static byte[] StringToFixedSizeByteArray(string data, int FixedSize, bool LastCharacterIsNull)
        {
            byte[] workbuff = new byte[FixedSize];

            byte[] origBytes = Encoding.ASCII.GetBytes(data);

            Array.Copy(origBytes, 0, workbuff, 0, Math.Min(workbuff.Length, origBytes.Length));

            // Forces a terminator even when the text filled the whole buffer.
            if (LastCharacterIsNull)
                workbuff[workbuff.Length - 1] = 0x00;

            return workbuff;
        }

        /// <summary>
        /// Splits the buffer into fixed-width records and cuts each at its first NUL. The data
        /// length past startingIDX must be a multiple of LeapSize, or the last GetString reads past
        /// the end.
        /// </summary>
        public static string[] ByteArrayToStrings(byte[] data, int startingIDX, int LeapSize)
        {
            List<string> sData = new List<string>();

            for (int i = startingIDX; i < data.Length; i += LeapSize)
            {
                string addRes = Encoding.ASCII.GetString(data, i, LeapSize);

                sData.Add(addRes.Split('\0')[0]);
            }

            return sData.ToArray();
        }

        /// <summary>
        /// Converts a fixed size Byte Array into a C# String.  If the string contains Null, that is where the string ends.
        /// </summary>
        /// <param name="data">Byte Array with some value to convert to C# String</param>
        /// <param name="startingIDX">Starting Index in Byte Array</param>
        /// <param name="Length">Number of bytes in Byte Array that will be converted.</param>
        public static string ByteArrayToChoppedString(byte[] data, int startingIDX, int Length)
        {
            string output = "";

            string addRes = Encoding.ASCII.GetString(data, startingIDX, Length);

            // Everything from the first NUL on is dropped.
            output = addRes.Split('\0')[0];

            return output;
        }

        /// <summary>
        /// Converts a byte array into a string of HEX bytes.
        /// </summary>
        /// <param name="data">Byte Array to convert to HEX String.</param>
        /// <param name="startingIDX">Starting Position in Byte Array.</param>
        /// <param name="Length">Total ammount of bytes to read in Array.</param>
        /// <param name="strDivider">Divider of each character in HEX String</param>
        /// <returns>HEX String</returns>
        public static string ByteArrayToHEXString(this byte[] data, int startingIDX, int Length, string strDivider)
        {
            string output = "";

            // Stops at the end of the array even if Length asks for more; the divider also follows
            // the last byte.
            for (int i = startingIDX; (i < startingIDX + Length) && (i < data.Length); i++)
            {
                output += data[i].ToString("X2") + strDivider;
            }

            return output;        
        }

        public static int GetHexVal(char hex)
        {
            int val = (int)hex;

            // Maps '0'-'9' to 0-9 and 'A'-'F' to 10-15; only uppercase hex digits give correct
            // values.
            return val - (val < 58 ? 48 : 55);
        }

        public static byte[] HEXStringToByteArray(string strHEX)
        {
            List<byte> Result = new List<byte>();

            string newString = strHEX;

            // Only a lowercase "0x" prefix is stripped.
            if (newString.StartsWith("0x"))
            {
                newString = newString.Substring(2);
            }

            for (int i = 0; i < newString.Length; i += 2)
            {
                int b1 = newString[i];
                // An odd number of digits makes this index run past the end of the string.
                int b2 = newString[i + 1];

                int firstByte = (b1 - (b1 < 58 ? 48 : 55)) << 4;
                int secondByte = (b2 - (b2 < 58 ? 48 : 55));

                Result.Add((byte)(firstByte + secondByte));
            }

            return Result.ToArray();
        }
    }
}
