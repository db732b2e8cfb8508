/*
 * Draws a ReportData onto A4 pages with PdfSharpCore and returns the saved PDF bytes. The
 * constructor registers the font file for the whole process and builds the fixed fonts. Render
 * then draws the title, the header table and each section's blocks. All helpers share the current
 * page, its XGraphics and a vertical cursor _y in points. Before each row or text line they call
 * EnsureSpace, which adds the footer and opens a fresh page when the item would cross the bottom
 * limit. Table cells wrap by measured width, and each row takes the height of its tallest cell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace CounterDrone.Core.Reporting
{
    /// <summary>
    /// 标准报告 PDF 模板
    /// A4 纵向 | CJK 字体支持 | 自动翻页 | 表格内文本自动换行
    /// </summary>
    public class StandardPdfTemplate : IReportTemplate
    {
        private readonly string _fontFamily;
        /// <summary>
        /// Built once in the constructor from the registered family; sizes are in points.
        /// </summary>
        private XFont _titleFont, _sectionFont, _tableHeaderFont,
                      _tableCellFont, _textFont, _footerFont;

        // A4 尺寸 & 边距
        private static readonly double MarginPt = MmToPt(MarginMm);
        /// <summary>
        /// Side and top margin of 20 mm, about 56.7 pt. The 15 mm footer band sets the bottom limit
        /// instead.
        /// </summary>
        private const double MarginMm = 20;
        private const double FooterMm = 15;

        // 颜色
        private static readonly XColor HeaderBgColor = XColor.FromArgb(240, 240, 240);
        private static readonly XColor BorderColor = XColor.FromArgb(180, 180, 180);
        private static readonly XColor TitleColor = XColor.FromArgb(30, 30, 30);
        private static readonly XColor SectionColor = XColor.FromArgb(50, 50, 50);

        /// <summary>
        /// A point is 1/72 inch and an inch is 25.4 mm, so 20 mm gives 20 × 72 / 25.4 ≈ 56.69 pt.
        /// </summary>
        private static double MmToPt(double mm) => mm * 72 / 25.4;

        public StandardPdfTemplate(string fontPath, string fontFamily)
        {
            // Register installs the resolver only once per process. If another template was built
            // first with a different file, text here is drawn with that earlier font data.
            CjkFontResolver.Register(fontPath, fontFamily);
            _fontFamily = fontFamily;

            _titleFont = new XFont(_fontFamily, 22, XFontStyle.Bold);
            _sectionFont = new XFont(_fontFamily, 15, XFontStyle.Bold);
            _tableHeaderFont = new XFont(_fontFamily, 11, XFontStyle.Bold);
            _tableCellFont = new XFont(_fontFamily, 11);
            _textFont = new XFont(_fontFamily, 12);
            _footerFont = new XFont(_fontFamily, 9);
        }

        /// <summary>
        /// Each call starts a new document, so page numbering starts again at 1.
        /// </summary>
        public byte[] Render(ReportData data)
        {
            // NewPage increments the counter before anything is drawn, so zero here makes the
            // first page number 1.
            _pageNum = 0;
            var doc = new PdfDocument();
            doc.Info.Title = data.Title;

            // This must run first: it creates _page and _gfx, which every drawing helper and the
            // column-width measurement use.
            NewPage(doc);

            // 标题
            DrawTitle(data.Title);

            // 头部元数据
            if (data.Header.Count > 0)
            {
                // Reserves room for at least the heading row; the table checks space again before
                // each row.
                EnsureSpace(30);
                DrawKeyValueTable(data.Header, "项目", "值");
                _y += 16;
            }

            // 各章节
            foreach (var section in data.Sections)
            {
                EnsureSpace(40);
                DrawSectionTitle(section.Title);

                foreach (var block in section.Blocks)
                    RenderBlock(doc, block);

                _y += 16;
            }

            // Only the last page is stamped here. Every earlier page gets its footer from
            // EnsureSpace just before the next page replaces it.
            DrawFooter();

            using var ms = new MemoryStream();
            doc.Save(ms, false);
            return ms.ToArray();
        }

        // ================================================================
        //  页面管理
        // ================================================================

        private PdfPage? _page;
        private XGraphics? _gfx;
        /// <summary>
        /// Top of the next item on the current page, in points from the page top; helpers add their
        /// own height after drawing.
        /// </summary>
        private double _y;
        private double _contentWidth;
        private double _bottomMargin;  // 可用区域底部 Y
        private int _pageNum;

        private void NewPage(PdfDocument doc)
        {
            _page = doc.AddPage();
            _page.Size = PdfSharpCore.PageSize.A4;
            _gfx = XGraphics.FromPdfPage(_page);
            _y = MarginPt;
            // On A4 (595 × 842 pt) this gives about 595 − 2 × 56.69 ≈ 481.6 pt of width, and a
            // bottom limit of 842 − 42.52 ≈ 799.5 pt.
            _contentWidth = _page.Width.Point - 2 * MarginPt;
            _bottomMargin = _page.Height.Point - MmToPt(FooterMm);
            _pageNum++;
        }

        /// <summary>
        /// 确保当前页剩余空间 ≥ neededPt，否则翻新页
        /// </summary>
        private void EnsureSpace(double neededPt)
        {
            // A page that is still empty is kept, so a request larger than a whole page starts no
            // blank page; the content then overflows its bottom.
            if (_y + neededPt > _bottomMargin && _y > MarginPt)
            {
                // The footer must go on the page being left, before _page and _gfx are replaced.
                // Owner supplies the document, so callers need not pass it in.
                DrawFooter();
                NewPage(_page.Owner);
            }
        }

        // ================================================================
        //  底栏页码
        // ================================================================

        private void DrawFooter()
        {
            // Centered across the full page width, with its top 7.5 mm (≈21.3 pt) above the bottom
            // edge, inside the footer band.
            double footerY = _page.Height.Point - MmToPt(FooterMm / 2);
            var fmt = new XStringFormat { Alignment = XStringAlignment.Center };
            _gfx.DrawString(
                $"第 {_pageNum} 页",
                _footerFont, XBrushes.Gray,
                new XRect(0, footerY, _page.Width.Point, MarginMm),
                fmt);
        }

        // ================================================================
        //  标题 & 章节标题
        // ================================================================

        private void DrawTitle(string title)
        {
            var fmt = new XStringFormat { Alignment = XStringAlignment.Center };
            // The title is drawn centered in a fixed-height box with no EnsureSpace call, because
            // it sits at the top of the first page. The cursor then moves down by the box height
            // plus 4 pt.
            double titleMaxH = _titleFont.GetHeight() + 10;
            _gfx.DrawString(title, _titleFont, new XSolidBrush(TitleColor),
                new XRect(MarginPt, _y, _contentWidth, titleMaxH), fmt);
            _y += titleMaxH + 4;
        }

        private void DrawSectionTitle(string title)
        {
            // Render reserves 40 pt before each section title, so a title that would start within
            // 40 pt of the bottom limit moves to a new page.
            double sectionH = _sectionFont.GetHeight() + 6;
            _gfx.DrawString(title, _sectionFont, new XSolidBrush(SectionColor),
                new XRect(MarginPt, _y, _contentWidth, sectionH),
                new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Near });
            _y += sectionH;
        }

        // ================================================================
        //  Block 渲染分发
        // ================================================================

        private void RenderBlock(PdfDocument doc, ReportBlock block)
        {
            // Other block subtypes draw nothing; each drawn block is followed by a 4 pt gap.
            switch (block)
            {
                case KeyValueBlock kv:
                    DrawKeyValueTable(kv.Items, kv.LabelHeader, kv.ValueHeader);
                    _y += 4;
                    break;

                case TableBlock tb:
                    if (!string.IsNullOrEmpty(tb.Caption))
                    {
                        EnsureSpace(MarginMm);
                        _gfx.DrawString(tb.Caption, _textFont, XBrushes.Black,
                            new XRect(MarginPt, _y, _contentWidth, 16),
                            new XStringFormat { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Near });
                        // The caption box is 16 pt high and the cursor moves 18 pt, leaving a 2 pt
                        // gap above the table.
                        _y += 18;
                    }
                    DrawTable(tb.Headers, tb.Rows);
                    _y += 4;
                    break;

                case TextBlock tb:
                    RenderTextBlock(tb);
                    _y += 4;
                    break;
            }
        }

        // ================================================================
        //  键值表（2列）
        // ================================================================

        private void DrawKeyValueTable(
            List<MetaItem> items, string labelHeader, string valueHeader)
        {
            // On the A4 width this gives about 168.6 pt for labels and 313.0 pt for values.
            double labelW = _contentWidth * 0.35;
            double valueW = _contentWidth - labelW;
            double rowH = 22;

            double x = MarginPt;

            // 表头行
            EnsureSpace(rowH);
            _gfx.DrawRectangle(new XSolidBrush(HeaderBgColor), x, _y, _contentWidth, rowH);
            _gfx.DrawCellText(labelHeader, _tableHeaderFont, x + 6, _y, labelW, rowH);
            _gfx.DrawCellText(valueHeader, _tableHeaderFont, x + labelW + 6, _y, valueW, rowH);
            _gfx.DrawRectangle(new XPen(BorderColor), x, _y, _contentWidth, rowH);
            _gfx.DrawLine(new XPen(BorderColor), x + labelW, _y, x + labelW, _y + rowH);
            _y += rowH;

            // 数据行
            foreach (var item in items)
            {
                // Only the value is wrapped, to the column width less 12 pt: a 6 pt inset on the
                // left and the same kept on the right.
                var valueLines = WrapText(item.Value, valueW - 12, _tableCellFont);
                double lineH = _tableCellFont.GetHeight();
                // Example with a 13 pt line height: three lines give 3 × 13 + 8 = 47 pt. One line
                // gives 21 pt, which is raised to the 22 pt minimum.
                rowH = Math.Max(22, valueLines.Count * lineH + 8);

                // Checked after the height is known, so a row moves to the next page whole and is
                // never split.
                EnsureSpace(rowH);

                // 键只画一行
                _gfx.DrawCellText(item.Label, _tableCellFont, x + 6, _y, labelW, rowH);

                // 值可能多行，垂直居中
                var valueLineCount = valueLines.Count;
                if (valueLineCount == 1)
                {
                    _gfx.DrawCellText(valueLines[0], _tableCellFont, x + labelW + 6, _y, valueW, rowH);
                }
                else
                {
                    double textBlockH = valueLineCount * lineH;
                    // Each line is drawn top-aligned in its own line-high box, starting where the
                    // block is centered. In the 47 pt example, topSpace = (47 − 39) / 2 = 4 pt.
                    double topSpace = (rowH - textBlockH) / 2;
                    for (int i = 0; i < valueLineCount; i++)
                    {
                        // 不带 Center 的 DrawCellText 会单独画每一行
                        _gfx.DrawCellText(valueLines[i], _tableCellFont, x + labelW + 6, _y + topSpace + i * lineH, valueW, lineH, centerVertical: false);
                    }
                }

                _gfx.DrawRectangle(new XPen(BorderColor), x, _y, _contentWidth, rowH);
                _gfx.DrawLine(new XPen(BorderColor), x + labelW, _y, x + labelW, _y + rowH);
                _y += rowH;
            }
        }

        // ================================================================
        //  通用表格（支持文本自动换行）
        // ================================================================

        private void DrawTable(string[] headers, List<string[]> rows)
        {
            double x = MarginPt;
            // 根据内容自动计算列宽比例
            double[] colWidths = CalculateColumnWidths(headers, rows, _contentWidth);
            // Header text is not wrapped; the heading row stays 22 pt high however wide its labels
            // are.
            double rowH = 22;

            // 表头行
            EnsureSpace(rowH);
            _gfx.DrawRectangle(new XSolidBrush(HeaderBgColor), x, _y, _contentWidth, rowH);
            double cx = x;
            for (int i = 0; i < headers.Length; i++)
            {
                _gfx.DrawCellText(headers[i], _tableHeaderFont, cx + 4, _y, colWidths[i], rowH);
                cx += colWidths[i];
            }
            _gfx.DrawRectangle(new XPen(BorderColor), x, _y, _contentWidth, rowH);
            cx = x;
            for (int i = 0; i < headers.Length - 1; i++)
            {
                cx += colWidths[i];
                _gfx.DrawLine(new XPen(BorderColor), cx, _y, cx, _y + rowH);
            }
            _y += rowH;

            // 数据行
            foreach (var row in rows)
            {
                // 为每个单元格计算换行
                var cellLines = new List<string>[row.Length];
                int maxLines = 1;
                // colWidths has one entry per header, so every row is expected to have no more
                // cells than there are headers.
                for (int i = 0; i < row.Length; i++)
                {
                    cellLines[i] = WrapText(row[i], colWidths[i] - 8, _tableCellFont);
                    maxLines = Math.Max(maxLines, cellLines[i].Count);
                }
                double lineH = _tableCellFont.GetHeight();
                // The tallest cell sets the row height by the same rule as in the key-value table;
                // shorter cells are centered inside it.
                rowH = Math.Max(22, maxLines * lineH + 8);

                EnsureSpace(rowH);
                cx = x;
                for (int i = 0; i < row.Length; i++)
                {
                    // 垂直居中
                    var lines = cellLines[i];
                    if (lines.Count == 1)
                    {
                        _gfx.DrawCellText(lines[0], _tableCellFont, cx + 4, _y, colWidths[i], rowH);
                    }
                    else
                    {
                        double textBlockH = lines.Count * lineH;
                        double topSpace = (rowH - textBlockH) / 2;
                        for (int j = 0; j < lines.Count; j++)
                            _gfx.DrawCellText(lines[j], _tableCellFont, cx + 4, _y + topSpace + j * lineH, colWidths[i], lineH, centerVertical: false);
                    }
                    cx += colWidths[i];
                }

                _gfx.DrawRectangle(new XPen(BorderColor), x, _y, _contentWidth, rowH);
                cx = x;
                // Dividers follow the header count, so a short row still shows the full column
                // grid.
                for (int i = 0; i < headers.Length - 1; i++)
                {
                    cx += colWidths[i];
                    _gfx.DrawLine(new XPen(BorderColor), cx, _y, cx, _y + rowH);
                }
                _y += rowH;
            }
        }

        // ================================================================
        //  文本块渲染（支持换行和加粗）
        // ================================================================

        private void RenderTextBlock(TextBlock block)
        {
            // A bold block gets a new 12 pt bold font on each call; plain text shares _textFont.
            var font = block.Bold ? new XFont(_fontFamily, 12, XFontStyle.Bold) : _textFont;
            // Lines advance by a fixed 14 pt, not by the font's own height.
            double lineH = 14;

            // 先按 \n 拆分段落，再按宽度自动换行
            var paragraphs = block.Text.Split('\n');
            foreach (var para in paragraphs)
            {
                var wrapped = WrapText(para, _contentWidth, font);
                foreach (var line in wrapped)
                {
                    // Space is checked per line, so a long text block can continue on the next
                    // page between any two lines.
                    EnsureSpace(16);
                    // The point overload places text by its baseline, so the +12 offset keeps 12
                    // pt glyphs inside the 14 pt line step.
                    _gfx.DrawString(line, font, XBrushes.Black,
                        MarginPt, _y + 12);
                    _y += lineH;
                }
            }
            _y += 2;
        }

        // ================================================================
        //  列宽自动计算（基于表头+内容）
        // ================================================================

        private double[] CalculateColumnWidths(string[] headers,
            List<string[]> rows, double totalWidth)
        {
            // Each column starts at its widest measured text, plus 16 pt of padding. Headers are
            // measured with the header font and cells with the cell font.
            int colCount = headers.Length;
            var maxLengths = new double[colCount];

            // 考虑表头和内容，取最大宽度
            for (int i = 0; i < colCount; i++)
            {
                maxLengths[i] = _gfx.MeasureString(headers[i], _tableHeaderFont).Width;
                foreach (var row in rows)
                {
                    if (i < row.Length)
                    {
                        var w = _gfx.MeasureString(row[i], _tableCellFont).Width;
                        maxLengths[i] = Math.Max(maxLengths[i], w);
                    }
                }
            }

            // 加上内边距
            for (int i = 0; i < colCount; i++)
                maxLengths[i] += 16;

            // Columns shrink by one common ratio only when their sum exceeds the available width.
            // Example: natural widths of 116, 216 and 316 pt sum to 648 pt against 481.6 pt,
            // giving about 86.2, 160.5 and 234.9 pt. Narrower tables keep their natural widths,
            // and the last cell then reaches into the unused part of the full-width outline.
            var total = maxLengths.Sum();
            if (total > totalWidth)
            {
                var ratio = totalWidth / total;
                for (int i = 0; i < colCount; i++)
                    maxLengths[i] *= ratio;
            }

            return maxLengths;
        }

        // ================================================================
        //  文本自动换行（按宽度拆分）
        // ================================================================

        /// <summary>
        /// 将文本按最大宽度拆分为多行
        /// 优先在空格处断行，如果单行仍超宽则按字符截断
        /// </summary>
        private List<string> WrapText(string text, double maxWidth, XFont font)
        {
            var lines = new List<string>();
            // Null or empty text still yields one empty line, so the cell gets one line of height.
            if (string.IsNullOrEmpty(text)) { lines.Add(""); return lines; }

            // 先按 \n 拆分
            var paragraphs = text.Split('\n');
            foreach (var para in paragraphs)
            {
                // An empty paragraph, such as the one between two consecutive newlines, keeps a
                // blank line.
                if (string.IsNullOrEmpty(para))
                {
                    lines.Add("");
                    continue;
                }

                // 尝试用空格分词断行
                var words = para.Split(' ');
                // Words are added greedily while the measured line fits. Text without spaces, such
                // as a run of CJK characters, counts as one word and is broken by the character
                // loop below.
                var current = "";
                foreach (var word in words)
                {
                    var test = current == "" ? word : current + " " + word;
                    if (_gfx.MeasureString(test, font).Width <= maxWidth)
                    {
                        current = test;
                    }
                    else
                    {
                        if (current != "")
                            lines.Add(current);

                        // 如果单个词就超宽，按字符拆分
                        if (_gfx.MeasureString(word, font).Width > maxWidth)
                        {
                            current = "";
                            foreach (var ch in word)
                            {
                                var test2 = current + ch;
                                if (_gfx.MeasureString(test2, font).Width <= maxWidth)
                                {
                                    current = test2;
                                }
                                else
                                {
                                    lines.Add(current);
                                    // The overflowing character opens the next chunk. The last
                                    // chunk stays in current, so following words can join it.
                                    current = ch.ToString();
                                }
                            }
                        }
                        else
                        {
                            current = word;
                        }
                    }
                }
                if (current != "")
                    lines.Add(current);
            }

            return lines;
        }
    }

    /// <summary>
    /// XGraphics 扩展方法 — 在单元格矩形内绘制文本
    /// </summary>
    internal static class GfxExtensions
    {
        /// <summary>
        /// Text is left-aligned in the box and centered vertically by default. Callers drawing
        /// multi-line cells pass false and place each line's box themselves.
        /// </summary>
        public static void DrawCellText(this XGraphics gfx,
            string text, XFont font, double x, double y, double width, double height,
            bool centerVertical = true)
        {
            var rect = new XRect(x, y, width, height);
            var fmt = new XStringFormat
            {
                Alignment = XStringAlignment.Near,
                LineAlignment = centerVertical ? XLineAlignment.Center : XLineAlignment.Near,
            };
            gfx.DrawString(text, font, XBrushes.Black, rect, fmt);
        }
    }
}
