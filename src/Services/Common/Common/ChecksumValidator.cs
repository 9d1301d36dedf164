/*
 * Checks whether a file's MD5 digest matches any of a set of expected hashes. It returns false
 * when the path is null or empty, when no file exists there, or when no key matches.
 * ValidateChecksum reads and hashes the whole file once, then hands each candidate key to
 * SequenceEqual, a private byte-by-byte comparer.
 */
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;

namespace ATV71Dtm.Services.Common.Common
{
    public class ChecksumValidator
    {
        public static bool ValidateChecksum(string dllPath, IEnumerable<byte[]> dKeys)
        {
            bool validationResult = false;

            if (!string.IsNullOrEmpty(dllPath) && File.Exists(dllPath))
            {
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream fileStream = File.OpenRead(dllPath))
                    {
                        byte[] valueHashed = md5.ComputeHash(fileStream);

                        // Keys are tried in order and the loop stops at the first match; an empty
                        // key set leaves the result false.
                        foreach (byte[] dKey in dKeys)
                        {
                            if (SequenceEqual(dKey, valueHashed, null))
                            {
                                validationResult = true;
                                break;
                            }
                        }
                    }
                }
            }

            return validationResult;
        }

        private static bool SequenceEqual(IEnumerable<byte> first, IEnumerable<byte> second, IEqualityComparer<byte> comparer)
        {
            if (comparer == null)
            {
                comparer = EqualityComparer<byte>.Default;
            }

            // A null on either side counts as unequal, so a null entry in the key list never
            // matches and does not throw.
            if (first != null && second != null)
            {
                using (IEnumerator<byte> e1 = first.GetEnumerator())
                using (IEnumerator<byte> e2 = second.GetEnumerator())
                {
                    while (e1.MoveNext())
                    {
                        if (!(e2.MoveNext() && comparer.Equals(e1.Current, e2.Current)))
                        {
                            return false;
                        }
                    }
                    // Sequences of different lengths are unequal. The loop above catches a second
                    // sequence that is shorter; this check catches one that is longer, such as a
                    // 17-byte key against a 16-byte digest.
                    if (e2.MoveNext())
                    {
                        return false;
                    }
                }

                return true;
            }

            else
            {
                return false;
            }
        }
    }
}
