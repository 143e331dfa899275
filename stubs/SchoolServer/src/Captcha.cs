// 替身：学校 Web API 服务器的验证码图片（24位 BMP，数字用 5x7 点阵画出，不依赖字体）。
using System;
using System.IO;

namespace SchoolServer
{
    /// <summary>
    /// 验证码图片
    /// </summary>
    public static class Captcha
    {
        /// <summary>
        /// 数字 0-9 的 5x7 点阵，逐行
        /// </summary>
        private static readonly string[] Font =
        {
            "01110100011001110101110011000101110", "00100011000010000100001000010001110",
            "01110100010000100010001000100011111", "11110000010000101110000010000111110",
            "00010001100101010010111110001000010", "11111100001111000001000011000101110",
            "00110010001000011110100011000101110", "11111000010001000100010000100001000",
            "01110100011000101110100011000101110", "01110100011000101111000010001001100"
        };

        private const int Scale = 4;

        public static byte[] Bitmap(string code, Random random)
        {
            int width = 8 * 2 + code.Length * 6 * Scale;
            int height = 7 * Scale + 16;
            int stride = (width * 3 + 3) / 4 * 4;
            byte[] pixels = new byte[stride * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte shade = (byte)(220 + random.Next(36));
                    bool ink = false;
                    int cell = (x - 8) / (6 * Scale);
                    int col = (x - 8) % (6 * Scale) / Scale;
                    int row = (y - 8) / Scale;
                    if (x >= 8 && cell < code.Length && col < 5 && y >= 8 && row < 7)
                    {
                        ink = Font[code[cell] - '0'][row * 5 + col] == '1';
                    }
                    // BMP 自下而上存放
                    int offset = (height - 1 - y) * stride + x * 3;
                    pixels[offset] = ink ? (byte)140 : shade;
                    pixels[offset + 1] = ink ? (byte)40 : shade;
                    pixels[offset + 2] = ink ? (byte)20 : shade;
                }
            }
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(54 + pixels.Length);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(pixels.Length);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
                writer.Write(pixels);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
