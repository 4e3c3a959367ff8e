// Замена внешней сборки Core: сравнение массивов по содержимому.
namespace Core.Utils
{
    public static class Arrays
    {
        public static int GetHashCode(byte[] array)
        {
            var hash = 17;
            foreach (var b in array)
            {
                hash = hash * 31 + b;
            }

            return hash;
        }

        public static bool Equal(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
            {
                return a == b;
            }

            for (var i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
