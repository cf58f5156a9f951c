namespace IxlaRen
{
    public static class StringHasher
    {
        public static unsafe int GetHash(string strToHash)
        {
            fixed (char* str = strToHash)
            {
                char* chPtr = str;
                int num = 352654597;
                int num2 = num;
                // Two chars are read as one int, so each loop pass consumes four chars, split
                // between the two accumulators.
                int* numPtr = (int*)chPtr;
                for (int i = strToHash.Length; i > 0; i -= 4)
                {
                    num = (((num << 5) + num) + (num >> 0x1b)) ^ numPtr[0];
                    // With two or fewer chars left, only the first accumulator takes input.
                    if (i <= 2)
                    {
                        break;
                    }
                    num2 = (((num2 << 5) + num2) + (num2 >> 0x1b)) ^ numPtr[1];
                    numPtr += 2;
                }
                return (num + (num2 * 0x5d588b65));
            }
        }
    }
}
