/*
 * Computes a 32-bit hash by reading the string's UTF-16 chars two at a time as ints and mixing
 * them into two interleaved running hashes.
 */
namespace IxlaRen
{
    public static class StringHasher
    {
        public static unsafe int GetHash(string strToHash)
        {
            fixed (char* str = strToHash)
            {
                int hash1 = 352654597;
                int hash2 = hash1;
                int* charPairPtr = (int*)str;
                for (int i = strToHash.Length; i > 0; i -= 4)
                {
                    hash1 = (((hash1 << 5) + hash1) + (hash1 >> 0x1b)) ^ charPairPtr[0];
                    // Each pass consumes four chars, two per hash; when two or fewer remain, only
                    // hash1 takes the final pair.
                    if (i <= 2)
                    {
                        break;
                    }
                    hash2 = (((hash2 << 5) + hash2) + (hash2 >> 0x1b)) ^ charPairPtr[1];
                    charPairPtr += 2;
                }
                return (hash1 + (hash2 * 0x5d588b65));
            }
        }
    }
}
