namespace WpfSharedLibrary.Utilities
{
    public static class ByteCountToString
    {
        static readonly string[] _sizeSuffixes =
        [
            "bytes",
            "KB",
            "MB",
            "GB",
            "TB",
            "PB",
            "EB",
            "ZB",
            "YB",
        ];

        /// <summary>
        /// Negative values are formatted as a leading '-' plus the text for the absolute value.
        /// Example: 1536 gives mag 1 and 1.5, so the result is "1.5 KB".
        /// </summary>
        public static string SizeSuffix(long value, int decimalPlaces = 1)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(decimalPlaces);

            if (value < 0)
            {
                // long.MinValue has no positive long; long.MaxValue, one byte less, stands in for it.
                return '-' + SizeSuffix(value == long.MinValue ? long.MaxValue : -value, decimalPlaces);
            }

            if (value == 0)
            {
                return "0 bytes";
            }

            // mag is 0 for bytes, 1 for KB, 2 for MB, etc.
            var mag = (int)Math.Log(value, 1024);

            // 1L << (mag * 10) == 2 ^ (10 * mag)
            // [i.e. the number of bytes in the unit corresponding to mag]
            var adjustedSize = value / (decimal)(1L << (mag * 10));

            // Make adjustment when the value is large enough that
            // it would round up to 1000.
            if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
            {
                mag += 1;
                adjustedSize /= 1024;
            }

            // The "n" format uses the current culture's group and decimal separators.
            return string.Format($"{{0:n{decimalPlaces}}} {{1}}", adjustedSize, _sizeSuffixes[mag]);
        }
    }
}
