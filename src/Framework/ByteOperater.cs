/*
 * Static helpers that turn byte arrays into strings and integers and back, and that slice, join,
 * compare, copy and reverse arrays; the class holds no state beyond three constant strings.
 * Multi-byte integer readers and writers use big-endian order (most significant byte first),
 * except ByteR2Int, which reads little-endian. Bad arguments mostly return a neutral value (null,
 * 0 or an empty array) instead of throwing. The Byte2string overloads all funnel into the
 * four-argument version, but they pick different default encodings: the overloads without a length
 * use gb2312, while the one with from and length uses UTF-8.
 */
using System;
using System.Text;

namespace SmartDownload.Framework
{
    /// <summary>
    /// byte操作类
    /// </summary>
    class ByteOperater
    {
        /// <summary>
        /// Format for Byte.ToString that gives exactly two uppercase hex digits per byte, so 10
        /// becomes "0A".
        /// </summary>
        private static readonly string HEX_FORMAT = "X2";

        /// <summary>
        /// GB2312编码
        /// </summary>
        internal static readonly string ENCODE_GB2312 = "gb2312";

        /// <summary>
        /// UTF-8编码
        /// </summary>
        internal static readonly string ENCODE_UTF8 = "utf-8";

        /// <summary>
        /// 指定编码方式的byte转字符串
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="textcode">文本编码</param>
        /// <param name="from">从指定位置开始转换，默认从0开始</param>
        /// <param name="length">转换的长度</param>
        /// <returns>转换的byte为空，返回null，否则返回转换后的字符串</returns>
        internal static string Byte2string(byte[] b, string textcode, int from, int length)
        {
            // A null array, a start outside the array or a non-positive length all give null, not
            // an empty string.
            if (b == null)
            {
                return null;
            }

            if (from >= b.Length || from < 0)
            {
                return null;
            }

            if (length <= 0)
            {
                return null;
            }

            // Clamp the length to what is left after from: with 10 bytes, from 4 and length 20,
            // count is 10 - 4 = 6, so only bytes 4 to 9 are decoded.
            int count = b.Length - from;

            if (count > length)
            {
                count = length;
            }
            // Encoding.GetEncoding throws ArgumentException for an encoding name it does not know,
            // and that exception is not caught here.
            return Encoding.GetEncoding(textcode).GetString(b, from, count);
        }

        /// <summary>
        /// 指定编码方式的byte转字符串
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="from">从指定位置开始转换，默认从0开始</param>
        /// <param name="length">转换的长度</param>
        /// <returns>转换的byte为空，返回null，否则返回转换后的字符串</returns>
        internal static string Byte2string(byte[] b, int from, int length)
        {
            // Unlike the shorter overloads below, this one defaults to UTF-8.
            return Byte2string(b, ENCODE_UTF8, from, length);
        }

        /// <summary>
        /// 指定编码方式的byte转字符串
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="textcode">文本编码</param>
        /// <param name="from">从指定位置开始转换，默认从0开始</param>
        /// <returns>转换的byte为空，返回null，否则返回转换后的字符串</returns>
        internal static string Byte2string(byte[] b, string textcode, int from)
        {
            // Decodes from from to the end of the array; an empty array gives null because from 0
            // is not below its length.
            return b == null ? null : Byte2string(b, textcode, from, b.Length - from);
        }

        /// <summary>
        /// 使用默认编码方式的byte转字符串
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="from">从指定位置开始转换，默认从0开始</param>
        /// <returns>转换的byte为空，返回null，否则返回转换后的字符串</returns>
        internal static string Byte2string(byte[] b, int from)
        {
            // With no encoding given, gb2312 is the default for this overload and for the
            // one-argument overload below.
            return Byte2string(b, ENCODE_GB2312, from);
        }

        /// <summary>
        /// 使用UTF-8编码方式的byte转字符串
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="textcode">文本编码</param>
        /// <returns>转换的byte为空，返回null，否则返回转换后的字符串</returns>
        internal static string Byte2string(byte[] b, string textcode)
        {
            // Decodes the whole array with the encoding the caller passes.
            return Byte2string(b, textcode, 0);
        }

        /// <summary>
        /// 使用默认编码方式的byte转字符串
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <returns>转换的byte为空，返回null，否则返回转换后的字符串</returns>
        internal static string Byte2string(byte[] b)
        {
            return Byte2string(b, ENCODE_GB2312);
        }

        /// <summary>
        /// 将字符串转换为指定编码方式的byte
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="textcode">文本编码</param>
        /// <returns>转换的字符串为空，返回0长度byte数组，否则返回转换后的byte数组</returns>
        internal static byte[] String2Byte(string str, string textcode)
        {
            // Null and whitespace-only input both give an empty array, so a string of spaces is
            // not encoded at all.
            if (str == null)
            {
                return new byte[0];
            }

            if (str.Trim() == string.Empty)
            {
                return new byte[0];
            }

            return Encoding.GetEncoding(textcode).GetBytes(str);
        }

        /// <summary>
        /// 将字符串转换为默认编码方式的byte
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>转换的字符串为空，返回0长度byte数组，否则返回转换后的byte数组</returns>
        internal static byte[] String2Byte(string str)
        {
            // Encodes with UTF-8, which differs from the gb2312 default used by the shortest
            // Byte2string overloads.
            return String2Byte(str, ENCODE_UTF8);
        }

        /// <summary>
        /// 取从给定byte位置起始 共2位 的 无符号的short的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="pos">起始位置</param>
        /// <returns>无符号short的值</returns>
        internal static ushort Byte2Ushort(byte[] b, int pos)
        {
            // Needs at least two bytes from pos onward, or the result is 0, so a value of 0 is
            // also what a too-short array gives.
            if (b == null || b.Length < pos + 2)
            {
                return 0;
            }
            ushort result = 0;

            int len = b.Length - pos;

            // The check above guarantees at least two bytes, so len always ends up as 2.
            if (len > 2)
            {
                len = 2;
            }

            for (int i = 0; i < len; i++)
            {
                // Big-endian: the byte at pos is shifted left by 8, so bytes 0x12, 0x34 give
                // 0x1234 = 4660.
                result += Convert.ToUInt16(Convert.ToUInt16(b[i + pos]) << (((len - i - 1) * 8)));
            }
            return result;
        }

        /// <summary>
        /// 取从第0位起始 共2位 的 无符号的short的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <returns>无符号short的值</returns>
        internal static ushort Byte2Ushort(byte[] b)
        {
            return Byte2Ushort(b, 0);
        }

        /// <summary>
        /// 取从给定byte位置起始 共4位 的 无符号的int的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="pos">起始位置</param>
        /// <returns>无符号int的值</returns>
        internal static uint Byte2Uint(byte[] b, int pos)
        {
            // Needs four bytes from pos onward; fewer gives 0.
            if (b == null || b.Length < pos + 4)
            {
                return 0;
            }
            uint result = 0;

            int len = b.Length - pos;

            if (len > 4)
            {
                len = 4;
            }

            for (int i = 0; i < len; i++)
            {
                // Big-endian: bytes 00 00 01 00 give 1 << 8 = 256.
                result += Convert.ToUInt32(b[i + pos]) << (((len - i - 1) * 8));
            }
            return result;
        }

        /// <summary>
        /// 取从第0位起始 共4位 的 无符号的int的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <returns>无符号int的值</returns>
        internal static uint Byte2Uint(byte[] b)
        {
            return Byte2Uint(b, 0);
        }

        /// <summary>
        /// byte数组转long
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <returns>long的值</returns>
        internal static ulong Byte2Ulong(byte[] b)
        {
            // Unlike the fixed-width readers, this takes however many bytes exist, up to 8, always
            // starting at index 0.
            if (b == null || b.Length <= 0)
            {
                return 0;
            }
            ulong result = 0;

            int len = b.Length;

            if (len > 8)
            {
                len = 8;
            }

            for (int i = 0; i < len; i++)
            {
                // The first byte is most significant over the bytes actually present: {0x01, 0x02}
                // gives 0x0102 = 258, not a value shifted to 64 bits.
                result += Convert.ToUInt64(b[i]) << (((len - i - 1) * 8));
            }
            return result;
        }

        /// <summary>
        /// byte数组转long
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <returns>long的值</returns>
        internal static long Byte2Long(byte[] b)
        {
            // Same reading as Byte2Ulong but into a signed long.
            if (b == null || b.Length <= 0)
            {
                return 0;
            }
            long result = 0;

            int len = b.Length;

            if (len > 8)
            {
                len = 8;
            }

            for (int i = 0; i < len; i++)
            {
                // With eight bytes, a first byte of 0x80 or more lands in the sign bit, so eight
                // 0xFF bytes give -1.
                result += Convert.ToInt64(b[i]) << (((len - i - 1) * 8));
            }
            return result;
        }

        /// <summary>
        /// 取从给定byte位置起始 共4位 的 int的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="pos">起始位置</param>
        /// <returns>int位数</returns>
        internal static int Byte2Int(byte[] b, int pos)
        {
            // Needs four bytes from pos onward; fewer gives 0.
            if (b == null || b.Length < pos + 4)
            {
                return 0;
            }
            int result = 0;

            int len = b.Length - pos;

            if (len > 4)
            {
                len = 4;
            }

            for (int i = 0; i < len; i++)
            {
                // Big-endian; a first byte of 0x80 or more shifted by 24 sets the sign bit, so
                // 0x80 00 00 00 gives int.MinValue.
                result += Convert.ToInt32(b[i + pos]) << (((len - i - 1) * 8));
            }
            return result;
        }

        /// <summary>
        /// 取从第0位起始 共4位 的 int的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <returns>int位数</returns>
        internal static int Byte2Int(byte[] b)
        {
            return Byte2Int(b, 0);
        }

        /// <summary>
        /// 取从给定byte位置起始 共2位 的 int的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="pos">起始位置</param>
        /// <returns>int位数</returns>
        internal static short Byte2Short(byte[] b, int pos)
        {
            // Needs two bytes from pos onward; fewer gives 0.
            if (b == null || b.Length < pos + 2)
            {
                return 0;
            }
            short result = 0;

            int len = b.Length - pos;

            if (len > 2)
            {
                len = 2;
            }

            for (int i = 0; i < len; i++)
            {
                // Each term is cast to short before adding, so 0xFF, 0xFE gives (short)0xFF00 =
                // -256 plus 254 = -2, matching 0xFFFE read as a signed short.
                result += (short)(Convert.ToInt16(b[i + pos]) << (((len - i - 1) * 8)));
            }
            return result;
        }

        /// <summary>
        /// 取从第0位起始 共2位 的 int的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <returns>int位数</returns>
        internal static short Byte2Short(byte[] b)
        {
            return Byte2Short(b, 0);
        }

        /// <summary>
        /// 按Intel格式取出byte数组按位数的int的值
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="from">起始位置</param>
        /// <param name="length">取的位数</param>
        /// <returns>byte数组按位数的int的值</returns>
        internal static int ByteR2Int(byte[] b, int from, int length)
        {
            // The bounds check uses the full requested length, so length 6 needs six bytes present
            // even though at most four are read.
            if (b == null || b.Length < from + length)
            {
                return 0;
            }
            int result = 0;

            int len = length;

            // Only up to four bytes fit in an int; a length of zero or less skips the loop and
            // returns 0.
            if (len > 4)
            {
                len = 4;
            }

            for (int i = from; i < from + len; i++)
            {
                // Little-endian: the byte at from is least significant, so {0x34, 0x12} read from
                // 0 with length 2 gives 0x1234 = 4660.
                result += Convert.ToInt32(b[i]) << ((i - from) * 8);
            }
            return result;
        }

        /// <summary>
        /// 将byte数组转为16进制的字符串
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <returns>转换后的字符串</returns>
        internal static string Byte2HexString(byte[] b)
        {
            // Null and empty arrays both give an empty string.
            if (b == null || b.Length <= 0)
            {
                return string.Empty;
            }
            string ret = string.Empty;
            foreach (byte tmp in b)
            {
                // Digits are joined with no separator: {0x0A, 0xFF} gives "0AFF".
                ret += tmp.ToString(HEX_FORMAT);
            }
            return ret;
        }

        /// <summary>
        /// 将int转为byte数组
        /// </summary>
        /// <param name="val">int值</param>
        /// <returns>byte数组</returns>
        internal static byte[] Int2Bytes(int val)
        {
            // Big-endian, the inverse of Byte2Int: 258 becomes {0, 0, 1, 2} and -1 becomes four
            // 0xFF bytes.
            byte[] value = new byte[4];
            value[3] = (byte)val;
            value[2] = (byte)(val >> 8);
            value[1] = (byte)(val >> 16);
            value[0] = (byte)(val >> 24);
            return value;
        }

        /// <summary>
        /// 将int转为byte数组
        /// </summary>
        /// <param name="val">int值</param>
        /// <returns>byte数组</returns>
        internal static byte[] Uint2Bytes(uint val)
        {
            // Same big-endian layout as Int2Bytes, for unsigned input; the inverse of Byte2Uint.
            byte[] value = new byte[4];
            value[3] = (byte)val;
            value[2] = (byte)(val >> 8);
            value[1] = (byte)(val >> 16);
            value[0] = (byte)(val >> 24);
            return value;
        }

        /// <summary>
        /// 将short转为byte数组
        /// </summary>
        /// <param name="val">short值</param>
        /// <returns>byte数组</returns>
        internal static byte[] Short2Bytes(short val)
        {
            // Big-endian two bytes, the inverse of Byte2Short: -2 becomes {0xFF, 0xFE}.
            byte[] value = new byte[2];
            value[1] = (byte)val;
            value[0] = (byte)(val >> 8);
            return value;
        }

        /// <summary>
        /// 将short转为byte数组
        /// </summary>
        /// <param name="val">short值</param>
        /// <returns>byte数组</returns>
        internal static byte[] Ushort2Bytes(ushort val)
        {
            // Big-endian two bytes, the inverse of Byte2Ushort: 4660 becomes {0x12, 0x34}.
            byte[] value = new byte[2];
            value[1] = (byte)val;
            value[0] = (byte)(val >> 8);
            return value;
        }

        /// <summary>
        /// 取出byte数组的子集
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="from">byte数组的起始位置</param>
        /// <param name="length">取出的长度</param>
        /// <returns>byte数组的子集</returns>
        internal static byte[] Subbyte(byte[] b, int from, int length)
        {
            // Invalid input gives an empty array, never null, so callers can read Length without a
            // null check.
            if (b == null)
            {
                return new byte[0];
            }

            if (from >= b.Length || from < 0)
            {
                return new byte[0];
            }

            if (length <= 0)
            {
                return new byte[0];
            }

            // Clamp to the bytes left: 10 bytes, from 8, length 5 gives a 2-byte result.
            int count = b.Length - from;
            if (count > length)
            {
                count = length;
            }
            byte[] ret = new byte[count];
            // The result is a new array filled byte by byte, so later writes to it do not touch b.
            for (int i = 0; i < count; i++)
            {
                ret[i] = b[from + i];
            }
            return ret;
        }

        /// <summary>
        /// 取出byte数组的子集
        /// </summary>
        /// <param name="b">byte数组</param>
        /// <param name="from">byte数组的起始位置</param>
        /// <returns>byte数组的子集</returns>
        internal static byte[] Subbyte(byte[] b, int from)
        {
            // Takes everything from from to the end; a from outside the array gives an empty array
            // through the checks above.
            return b == null ? new byte[0] : Subbyte(b, from, b.Length - from);
        }

        /// <summary>
        /// 合并byte数组
        /// </summary>
        /// <param name="a">byte数组a</param>
        /// <param name="b">byte数组b</param>
        /// <returns>合并后的byte数组</returns>
        internal static byte[] CombineBytes(byte[] a, byte[] b)
        {
            // Only both-null gives a new empty array.
            if (a == null && b == null)
            {
                return new byte[0];
            }
            // When one side is null or empty, the other array itself is returned, not a copy. An
            // empty a with a null b therefore returns null.
            if (a == null || a.Length == 0)
            {
                return b;
            }
            if (b == null || b.Length == 0)
            {
                return a;
            }

            // Both non-empty: a fills the front and b follows at offset a.Length.
            byte[] ret = new byte[a.Length + b.Length];
            Array.Copy(a, ret, a.Length);
            Array.Copy(b, 0, ret, a.Length, b.Length);
            return ret;
        }

        /// <summary>
        /// 比较byte数组
        /// </summary>
        /// <param name="a">byte数组a</param>
        /// <param name="b">byte数组b</param>
        /// <returns>比较结果</returns>
        internal static bool CompareBytes(byte[] a, byte[] b)
        {
            // Two nulls count as equal; one null against any array, even an empty one, counts as
            // different.
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            // Arrays of different lengths differ; otherwise the first mismatching byte ends the
            // loop with false.
            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 拷贝byte数组
        /// </summary>
        /// <param name="a">要拷贝的数组</param>
        /// <param name="b">数据数组</param>
        /// <param name="from">开始位置</param>
        internal static void CopyBytes(byte[] a, byte[] b, int from)
        {
            // Any invalid argument makes the method return without writing anything and without
            // reporting it.
            if (a == null || a.Length <= 0)
            {
                return;
            }
            if (b == null || b.Length <= 0)
            {
                return;
            }
            if (from < 0)
            {
                return;
            }

            // A start at or past the end of the target leaves nothing to write into.
            if (from >= a.Length)
            {
                return;
            }

            // If b fits after from it is copied whole; otherwise it is cut to fit: a of length 5,
            // b of length 4 and from 3 copy only b[0] and b[1] into a[3] and a[4].
            if (a.Length >= b.Length + from)
            {
                Array.Copy(b, 0, a, from, b.Length);
            }
            else
            {
                Array.Copy(b, 0, a, from, a.Length - from);
            }
        }

        /// <summary>
        /// 将字节数组反转
        /// </summary>
        /// <param name="a">字节数组</param>
        /// <returns>反转后的字节数组</returns>
        internal static byte[] ReverseBytes(byte[] a)
        {
            // Null and empty input both give a new empty array.
            if (a == null)
            {
                return new byte[0];
            }

            if (a.Length <= 0)
            {
                return new byte[0];
            }

            // The reversal goes into a new array, so the input is left unchanged: {1, 2, 3} gives
            // {3, 2, 1}.
            byte[] ret = new byte[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                ret[i] = a[a.Length - 1 - i];
            }

            return ret;
        }
    }
}
