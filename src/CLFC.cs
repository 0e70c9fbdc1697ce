/*
 * Reads a bitmap showing a character table of 12 columns by 16 rows and samples each cell as a 5x7
 * dot glyph. It prints the glyphs to the console as a C-style array initializer. AppStart loads
 * the image into the shared bmp field, calls DotSampling for every cell while the bitmap is open,
 * disposes it, then passes the collected columns to PrintOut. Entry n is labelled with the
 * single-byte code 0x20 + n, so the 192 cells cover 0x20 to 0xDF.
 */
using System;
using System.Linq;
using System.Text;

using System.Drawing;

namespace CharLCDFontCreator
{
    class CLFC
    {
        /// <summary>
        /// Pixel distance between the corners of neighbouring cells; sampling reaches pixel (434,
        /// 735), so GetPixel throws on a smaller image.
        /// </summary>
        const int ColumnStepX = 37;
        const int ColumnStepY = 47;

        const int GlyphCenterX = 18;//文字グリフの中心X
        const int GlyphCenterY = 16;//文字グリフの中心Y

        const int TotalDotW = 23; //グリフのピクセルトータルW
        const int TotalDotH = 33; //グリフのピクセルトータルH

        const int NumOfDotX = 5; //グリフのピクセル数W (tableの1文字ドット数W)
        const int NumOfDotY = 7; //グリフのピクセル数H (tableの1文字ドット数H)

        const int NumOfCharX = 12; //テーブルの文字数W
        const int NumOfCharY = 16; //テーブルの文字数H

        /// <summary>
        /// DotW = 23/5 = 4.6 and DotH = 33/7 ≈ 4.71; with the start offsets, a cell's first dot
        /// rounds to (9, 2) and its last to (27, 30).
        /// </summary>
        const double DotW = (double)TotalDotW / NumOfDotX;
        const double DotH = (double)TotalDotH / NumOfDotY;
        const double ToStartDotX = DotW * 2; //センタピクセルからグリフ左端ピクセルの長さ
        const double ToStartDotY = DotH * 3; //センタピクセルからグリフ上端ピクセルの長さ


        Bitmap bmp;

        public void AppStart(string filePath)
        {
            try
            {
                bmp = new Bitmap(filePath);
            }
            catch
            {
                Console.WriteLine("'{0}'がbmpまたはpngではありません.", filePath);
                // AppClose ends the process, so bmp is never used unloaded.
                Program.AppClose();
            }

            // The table is walked column by column, so
            // entry n covers code 0x20 + n.
            int[][] tableValue = new int[NumOfCharX * NumOfCharY][];
            int index = 0;

            for (int countX = 0; countX < NumOfCharX; ++countX)
            {
                int columnX = countX * ColumnStepX;
                for (int countY = 0; countY < NumOfCharY; ++countY)
                {
                    int columnY = countY * ColumnStepY;
                    // index = countX * 16 + countY, so column 1, row 2 becomes entry 18, code
                    // 0x32.
                    tableValue[index++] = DotSampling(columnX, columnY);
                }
            }
            bmp.Dispose();

            PrintOut(tableValue);
        }

        /// <summary>
        /// Returns one int per dot column, top dot in bit 0 and bottom in bit 6, so each value lies
        /// in 0 to 0x7F.
        /// </summary>
        int[] DotSampling(int columnX, int columnY)
        {
            int[] value = new int[NumOfDotX];

            const byte threshold = 48;
            for (int countX = 0; countX < NumOfDotX; ++countX)
            {
                double pixelX = columnX + GlyphCenterX - ToStartDotX + DotW * countX;
                int fontValue = 0;
                for (int countY = 0; countY < NumOfDotY; ++countY)
                {
                    double pixelY = columnY + GlyphCenterY - ToStartDotY + DotH * countY;
                    // Adding 0.5 before truncating rounds to the nearest pixel, e.g. 8.8 becomes
                    // 9.
                    int smpX = (int)(pixelX + 0.5);
                    int smpY = (int)(pixelY + 0.5);
                    Color col = bmp.GetPixel(smpX, smpY);
                    // A pixel whose integer mean of R, G and B is 48 or less counts as a lit dot
                    // (1).
                    int sampling = threshold < (col.R + col.G + col.B) / 3 ? 0 : 1;
                    fontValue |= sampling << countY;
                }
                value[countX] = fontValue;
            }
            return value;
        }

        void PrintOut(int[][] fontValues)
        {
            Encoding shiftJis = Encoding.GetEncoding("shift_jis");

            var sb = new StringBuilder();

            Console.WriteLine("{");
            for (int count = 0; count < fontValues.Length; ++count)
            {
                sb.Clear();
                sb.Append("\t{ ");
                // ORs all columns, so zero means the glyph has no lit dots.
                int fontFlag = 0;
                for (int cl = 0; cl < fontValues[count].Length; ++cl)
                {
                    if (0 < cl)
                    {
                        sb.Append(", ");
                    }
                    sb.AppendFormat("0x{0:X2}", fontValues[count][cl]);
                    fontFlag |= fontValues[count][cl];
                }
                sb.Append(" }");

                if (count != fontValues.Length - 1)
                {
                    sb.Append(",");
                }

                byte shiftJisCode = (byte)(0x20 + count);

                string ch = shiftJis.GetString(new byte[] { shiftJisCode });
                if (shiftJisCode == 0x20) ch = "' '"; //空白
                // These codes get fixed labels instead of the decoded character; the space is
                // quoted so it stays visible.
                if (shiftJisCode == 0x5c) ch = "'\\'"; //円
                if (shiftJisCode == 0x7e) ch = "'->'"; //矢印
                if (shiftJisCode == 0x7f) ch = "'<-'"; //矢印

                // Blank cells other than the space keep only their code in the comment.
                if (fontFlag == 0 && shiftJisCode != 0x20)
                {
                    ch = "";
                }

                sb.AppendFormat("\t// 0x{0:X2} {1}", shiftJisCode, ch);

                Console.WriteLine(sb.ToString());
            }
            Console.WriteLine("};\t//HD44780 Character Patterns (ROM Code:A00) Shift-JIS");
        }
    }
}
