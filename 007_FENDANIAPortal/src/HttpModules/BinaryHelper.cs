/*
 * Static helpers for byte arrays: cutting out ranges, joining two arrays, comparing contents, and
 * finding where one byte sequence first occurs inside another. Copy and both SubData overloads
 * copy into a new array with Array.ConstrainedCopy. Equals relies on SequenceIndexOf: for arrays
 * of equal length, a match at offset 0 means the whole arrays match.
 */
using System;

namespace FENDANIA.Portal.HttpModules
{
    class BinaryHelper
    {
        public static byte[] Copy(byte[] source, int index, int length)
        {
            byte[] dest = new byte[length];
            Array.ConstrainedCopy(source, index, dest, 0, length);
            return dest;
        }
        public static byte[] Combine(byte[] a, byte[] b)
        {
            if (a == null && b == null)
            {
                return null;
            }
            else if (a == null || b == null)
            {
                // When exactly one argument is null, the other array itself is returned, not a
                // copy, so later writes to the result change the caller's array.
                return a ?? b;
            }
            else
            {
                byte[] buffer = new byte[a.Length + b.Length];
                Array.ConstrainedCopy(a, 0, buffer, 0, a.Length);
                Array.ConstrainedCopy(b, 0, buffer, a.Length, b.Length);
                return buffer;
            }
        }

        public static bool Equals(byte[] source, byte[] compare)
        {
            if (source.Length != compare.Length)
            {
                return false;
            }
            else
            {
                // With equal lengths the search loop runs only at i = 0, so the result is 0 on a
                // full match and -1 otherwise.
                if (SequenceIndexOf(source, compare, 0) != 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
        }

        public static byte[] SubData(byte[] source, int startIndex)
        {
            // Takes everything from startIndex to the end; for example, length 10 and startIndex 4
            // give 6 bytes.
            byte[] dest = new byte[source.Length - startIndex];
            Array.ConstrainedCopy(source, startIndex, dest, 0, dest.Length);
            return dest;
        }
        public static byte[] SubData(byte[] source, int startIndex, int length)
        {
            byte[] dest = new byte[length];
            Array.ConstrainedCopy(source, startIndex, dest, 0, length);
            return dest;
        }
        public static int SequenceIndexOf(byte[] source, byte[] compare)
        {
            return SequenceIndexOf(source, compare, 0);
        }
        
        public static int SequenceIndexOf(byte[] source, byte[] compare, int startIndex)
        {
            int result = -1;
            int sourceTotal = source.Length;
            int compareTotal = compare.Length;
            if (startIndex < 0)
            {
                return -1;
            }

            // The last start position worth testing is sourceTotal - compareTotal; for example,
            // source {1,2,3,2,3} and compare {2,3} test i = 0..3 and return 1.
            for (int i = startIndex; i < (sourceTotal - compareTotal + 1); i++)
            {
                // 先比较第一位
                if (source[i] == compare[0] && source[i + compareTotal - 1] == compare[compareTotal - 1])
                {
                    int matchedCount = 0;
                    for (int j = 0; j < compare.Length; j++)
                    {
                        matchedCount++;
                        if (compare[j] != source[i + j])
                        {
                            break;
                        }
                    }
                    // The last byte was already checked as equal above, so any mismatch breaks the
                    // loop before the final position and matchedCount reaches compareTotal only on
                    // a full match.
                    if (matchedCount == compareTotal)
                    {
                        result = i;
                        break;
                    }
                }
            }
            return result;
        }
    }
}
