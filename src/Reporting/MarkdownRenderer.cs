/*
 * Turns a ReportData into Markdown text: an H1 title, the header items as a two-column table, then
 * each section as an H2 heading followed by its blocks. Each block type is written by its own
 * branch. Every block and every section ends with a blank line, so tables and paragraphs stay
 * separate.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CounterDrone.Core.Reporting
{
    /// <summary>
    /// Markdown 渲染器 — 将 ReportData 转为 Markdown 字符串
    /// </summary>
    public class MarkdownRenderer
    {
        public string Render(ReportData data)
        {
            var sb = new StringBuilder();

            // 标题
            sb.AppendLine($"# {data.Title}");
            sb.AppendLine();

            // 头部元数据
            AppendKeyValueTable(sb, "项目", "值", data.Header);
            sb.AppendLine();

            // 各章节
            foreach (var section in data.Sections)
            {
                sb.AppendLine($"## {section.Title}");
                sb.AppendLine();
                foreach (var block in section.Blocks)
                    RenderBlock(sb, block);
                sb.AppendLine();
            }

            return sb.ToString();
        }

        private void RenderBlock(StringBuilder sb, ReportBlock block)
        {
            // Blocks of any other subtype are skipped and add nothing, not even the trailing blank
            // line.
            switch (block)
            {
                case KeyValueBlock kv:
                    AppendKeyValueTable(sb, kv.LabelHeader, kv.ValueHeader, kv.Items);
                    sb.AppendLine();
                    break;
                case TableBlock tb:
                    if (!string.IsNullOrEmpty(tb.Caption))
                    {
                        sb.AppendLine($"### {tb.Caption}");
                        sb.AppendLine();
                    }
                    AppendTable(sb, tb.Headers, tb.Rows);
                    sb.AppendLine();
                    break;
                case TextBlock tb:
                    // Bold wraps the whole text in one pair of double asterisks.
                    if (tb.Bold)
                        sb.AppendLine($"**{tb.Text}**");
                    else
                        sb.AppendLine(tb.Text);
                    sb.AppendLine();
                    break;
            }
        }

        private static void AppendKeyValueTable(
            StringBuilder sb, string labelHeader, string valueHeader,
            List<MetaItem> items)
        {
            sb.AppendLine($"| {labelHeader} | {valueHeader} |");
            // The separator uses the header's character count plus two dashes, so the header "项目"
            // (2 characters) gives "----".
            sb.AppendLine($"|{"-".PadRight(labelHeader.Length + 2, '-')}|{"-".PadRight(valueHeader.Length + 2, '-')}|");
            foreach (var item in items)
                sb.AppendLine($"| {item.Label} | {item.Value} |");
        }

        private static void AppendTable(StringBuilder sb, string[] headers, List<string[]> rows)
        {
            sb.AppendLine("| " + string.Join(" | ", headers) + " |");
            sb.AppendLine("|" + string.Join("|", RepeatEach(headers, h => new string('-', h.Length + 2))) + "|");
            // Rows are joined as given, so a row with fewer or more cells than there are headers
            // produces a line of that width.
            foreach (var row in rows)
                sb.AppendLine("| " + string.Join(" | ", row) + " |");
        }

        private static IEnumerable<string> RepeatEach(string[] source, Func<string, string> fn)
        {
            // Lazily applies fn to each header in order, which gives the same result as Select.
            foreach (var item in source) yield return fn(item);
        }
    }
}
