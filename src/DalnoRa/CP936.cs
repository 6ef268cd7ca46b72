/*
 * Gives code page 936 as an Encoding subclass, and each of its six overrides hands its arguments
 * unchanged to the provider's encoding held in one field. Callers that need an Encoding of type
 * CP936 therefore get the provider's counts and conversions.
 */
using System.Text;

namespace DalnoRa
{
    /// <summary>
    /// Code page 936 (GB2312/GBK); the conversion itself is done by the CodePagesEncodingProvider
    /// of System.Text.Encoding.CodePages.
    /// </summary>
    public class CP936 : Encoding
    {
        /// <summary>
        /// Fetched once per instance, when the object is built, and read by every override below.
        /// </summary>
        private readonly Encoding encoding = CodePagesEncodingProvider.Instance.GetEncoding(936);

        /// <summary>
        /// Passing 936 makes the base class report that code page number, while the conversions
        /// themselves go through the field.
        /// </summary>
        public CP936() : base(936)
        {
        }

        public override int GetByteCount(char[] chars, int index, int count)
        {
            return encoding.GetByteCount(chars, index, count);
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return encoding.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return encoding.GetCharCount(bytes, index, count);
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            return encoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }

        public override int GetMaxByteCount(int charCount)
        {
            return encoding.GetMaxByteCount(charCount);
        }

        public override int GetMaxCharCount(int byteCount)
        {
            return encoding.GetMaxCharCount(byteCount);
        }
    }
}
