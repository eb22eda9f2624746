using System;
using System.Text;

namespace SOLRETOR.Common.Helpers
{
    public static class TeaCryptoHelper
    {
        /// <summary>
        /// Output is hex. Each pair of UTF-8 bytes becomes two 32-bit blocks, written as 8
        /// characters and then 16 hex digits. For example, "abc" is padded with '\0' to 4 bytes,
        /// giving 2 blocks and 32 hex digits.
        /// </summary>
        public static string EncryptStringToHexString(string Data, string Key)
        {
            // Verify the data parameter to encrypt.
            if (Data.Length == 0)
                throw new ArgumentException("Data must be at least 1 character in length.");

            // Pad the key so it is a minimum of 16 characters.
            uint[] KeyBytes = FormatKey(Key);

            // Verify that the data parameter passed in has an even length in bytes.
            // If needed, pad the data parameter with a NULL character.
            if (Encoding.UTF8.GetByteCount(Data) % 2 != 0)
                Data = Data + '\0';

            // Set the source and build the destination.
            byte[] Source = Encoding.UTF8.GetBytes(Data);
            string Return = string.Empty;
            uint[] Dest = new uint[2];

            // For each pair of source bytes, call code() to encode
            // them using the TEA algorithm.  Convert the encoded bits
            // to string and concatenate to the return variable.
            for (int Start = 0; Start < Source.Length; Start = Start + 2)
            {
                // Each block word holds only one source byte, and the cipher fills the other bits.
                Dest[0] = Source[Start];
                Dest[1] = Source[Start + 1];
                code(Dest, KeyBytes);
                Return = Return + ConvertUIntToString(Dest[0]) + ConvertUIntToString(Dest[1]);
            }
            return StringToHexString(Return);
        }

        public static string DecryptHexStringToString(string Data, string Key)
        {
            Data = HexStringToString(Data);
            uint[] KeyBytes = FormatKey(Key);
            int Pos = 0;
            uint[] Dest = new uint[2];
            // Each 8-character group decodes to two bytes, the low byte of each word.
            byte[] Return = new byte[(Data.Length / 8) * 2];

            // Traverse through the source, 8 characters at a time,
            // because you need 64 bits at a time to call decode().
            for (int Start = 0; Start < Data.Length; Start = Start + 8)
            {
                Dest[0] = ConvertStringToUInt(Data.Substring(Start, 4));
                Dest[1] = ConvertStringToUInt(Data.Substring(Start + 4, 4));
                decode(Dest, KeyBytes);
                Return[Pos++] = (byte)Dest[0];
                Return[Pos++] = (byte)Dest[1];
            }
            string ret = Encoding.UTF8.GetString(Return, 0, Return.Length);
            // Removes the single '\0' that encryption adds when the byte count is odd.
            if (ret[ret.Length - 1] == '\0')
                ret = ret.Substring(0, ret.Length - 1);
            return ret;
        }

        /// <summary>
        /// The key is padded with spaces or cut to exactly 16 characters, then packed 4 characters
        /// per word. For example, "abc" is used as "abc" followed by 13 spaces.
        /// </summary>
        public static uint[] FormatKey(string Key)
        {
            // Verify the key parameter used to encrypt and decrypt.
            if (Key.Length == 0)
                throw new ArgumentException("Key must be between 1 and 16 characters in length");

            // Pad the key so it is the correct length.
            Key = Key.PadRight(16, ' ').Substring(0, 16);

            // Put each group of 4 bytes into an unsigned integer.
            uint[] k = new uint[4];
            int j = 0;
            for (int i = 0; i < Key.Length; i = i + 4)
            {
                k[j++] = ConvertStringToUInt(Key.Substring(i, 4));
            }
            return k;
        }

        // TEA uses a key 128 bits long.  This is divided into
        // four 32 bit blocks.  Also uses 64 bits of data to encode.
        public static void code(uint[] v, uint[] k)
        {

            uint v0 = v[0];
            uint v1 = v[1];
            uint sum = 0;
            uint delta = 0x9e3779b9;
            uint Rounds = 32;

            // Encryption runs 32 rounds. decode must use the same count and start from the final
            // sum.
            while (Rounds-- > 0)
            {
                sum += delta;
                v0 += ((v1 << 4) + k[0]) ^ (v1 + sum) ^ ((v1 >> 5) + k[1]);
                v1 += ((v0 << 4) + k[2]) ^ (v0 + sum) ^ ((v0 >> 5) + k[3]);
            }

            v[0] = v0;
            v[1] = v1;
        }

        // TEA uses a key 128 bits long.  This is divided into
        // four 32 bit blocks.  Also uses 64 bits of data to decode.
        public static void decode(uint[] v, uint[] k)
        {

            uint Rounds = 32;
            uint sum;
            uint y = v[0];
            uint z = v[1];
            uint delta = 0x9e3779b9;

            // delta << 5 equals delta * 32, the sum after 32 encryption rounds, so decryption
            // undoes the rounds in reverse.
            sum = delta << 5;
            while (Rounds-- > 0)
            {
                z -= ((y << 4) + k[2]) ^ (y + sum) ^ ((y >> 5) + k[3]);
                y -= ((z << 4) + k[0]) ^ (z + sum) ^ ((z >> 5) + k[1]);
                sum -= delta;
            }
            v[0] = y;
            v[1] = z;
        }

        /// <summary>
        /// Little-endian packing: Input[0] fills the low byte. ConvertUIntToString reverses this
        /// exactly for characters up to 0xFF.
        /// </summary>
        public static uint ConvertStringToUInt(string Input)
        {
            uint Return = Input[0];
            Return += (uint)Input[1] << 8;
            Return += (uint)Input[2] << 16;
            Return += (uint)Input[3] << 24;
            return Return;
        }

        public static string ConvertUIntToString(uint Input)
        {
            StringBuilder Return = new StringBuilder();
            Return.Append((char)(Input & 0xFF));
            Return.Append((char)((Input >> 8) & 0xFF));
            Return.Append((char)((Input >> 16) & 0xFF));
            Return.Append((char)((Input >> 24) & 0xFF));
            return Return.ToString();
        }

        // convert a string of ASCII characters to HEX
        private static string StringToHexString(string asciiString)
        {
            string hex = "";
            foreach (char c in asciiString)
            {
                int tmp = c;
                // Characters here come from ConvertUIntToString and are at most 0xFF, so each one
                // always gives exactly two hex digits.
                hex += String.Format("{0:x2}", Convert.ToUInt32(tmp.ToString()));
            }
            return hex;
        }

        // convert HEX characters to a string
        public static string HexStringToString(string hexValue)
        {
            string strValue = "";
            // Reads two hex digits per character, so the input length must be even.
            while (hexValue.Length > 0)
            {
                strValue += System.Convert.ToChar(System.Convert.ToUInt32(hexValue.Substring(0, 2), 16)).ToString();
                hexValue = hexValue.Substring(2, hexValue.Length - 2);
            }
            return strValue;
        }
    }
}
