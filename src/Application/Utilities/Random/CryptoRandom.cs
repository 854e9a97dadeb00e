using System.Security.Cryptography;

namespace DalleRio.Application.Utilities.Random
{
    /// <summary>
    /// Random numbers from the cryptographic generator.
    /// </summary>
    public class CryptoRandom
    {
        /// <summary>
        /// Uniform over [minValue, maxValue); minValue when the two are equal.
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            return minValue == maxValue ? minValue : RandomNumberGenerator.GetInt32(minValue, maxValue);
        }
    }
}
