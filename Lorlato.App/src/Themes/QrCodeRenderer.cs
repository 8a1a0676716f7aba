/*
 * Turns text into a QR module grid for drawing. BuildScaled calls BuildMatrix, whose nested writer
 * encodes UTF-8 text with a one-module margin and copies the bits into a bool array; BuildScaled
 * then picks a pixel size per cell.
 */
using ZXing;
using System.Collections.Generic;

namespace Lorlato.App.Themes;

public static class QrCodeRenderer
{
    public static bool[,]? BuildMatrix(string? text, int sizeHint = 0)
    {
        if (string.IsNullOrEmpty(text)) return null;

        return new BarcodeWriterSvgless().Encode(text);
    }

    /// <summary>
    /// Scales the matrix so the QR shows up crisp at ~220px regardless of payload size.
    /// </summary>
    public static (bool[,] matrix, int cellPx)? BuildScaled(string? text, int targetPixels = 220)
    {
        var matrix = BuildMatrix(text);
        if (matrix is null) return null;

        var qrSize = matrix.GetLength(0);
        if (qrSize == 0) return null;

        // Integer division, floored at 2px: a 23-cell grid gets 220/23 = 9px per cell, while 150
        // cells would give 1 and be raised to 2.
        var cellPx = System.Math.Max(2, targetPixels / qrSize);
        return (matrix, cellPx);
    }

    private sealed class BarcodeWriterSvgless
    {
        public bool[,]? Encode(string text)
        {
            try
            {
                var hints = new System.Collections.Generic.Dictionary<EncodeHintType, object>
                {
                    [EncodeHintType.MARGIN] = 1,
                    [EncodeHintType.CHARACTER_SET] = "UTF-8"
                };
                var writer = new ZXing.QrCode.QRCodeWriter();
                var bitMatrix = writer.encode(text, BarcodeFormat.QR_CODE, 0, 0, hints);
                if (bitMatrix is null) return null;

                var width = bitMatrix.Width;
                var height = bitMatrix.Height;
                // Indexed [x, y], column first, so GetLength(0) in BuildScaled is the width.
                var result = new bool[width, height];
                for (var x = 0; x < width; x++)
                    for (var y = 0; y < height; y++)
                        result[x, y] = bitMatrix[x, y];
                return result;
            }
            catch
            {
                // Any encoding failure, such as text too long for a QR code, becomes null, and
                // BuildScaled passes that null on.
                return null;
            }
        }
    }
}
