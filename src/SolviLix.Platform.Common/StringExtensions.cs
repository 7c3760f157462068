/*
 * Hashes the UTF-8 text with MD5, upper-cased unless caseSensitive, and reads the first eight
 * bytes as a long.
 */
using System.Security.Cryptography;
using System.Text;

namespace SolviLix.Platform.Common;

public static class StringExtensions
{
  public static long ToPartitionKey(this string value, bool caseSensitive) => BitConverter.ToInt64(
    MD5.HashData(Encoding.UTF8.GetBytes(caseSensitive ? value : value.ToUpperInvariant())), 0);
}
