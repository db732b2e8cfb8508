/*
 * Defines the format-neutral report model used by the Markdown renderer, the PDF template and the
 * JSON converter. A report has a title, header key-value items, and sections that hold an ordered
 * list of blocks. Collections start empty and strings start as empty text, so a freshly created
 * object renders without null checks.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CounterDrone.Core.Reporting
{
    // ================================================================
    //  PDF 报告数据模型 — 用于将仿真报告输出为 PDF
    // ================================================================

    /// <summary>
    /// PDF报告根数据模型
    /// </summary>
    public class ReportData
    {
        public string Title { get; set; } = "";
        public List<MetaItem> Header { get; set; } = new();
        public List<ReportSection> Sections { get; set; } = new();
    }

    /// <summary>
    /// PDF报告元数据项（键值对）
    /// </summary>
    public class MetaItem
    {
        public string Label { get; set; } = "";
        public string Value { get; set; } = "";
    }

    /// <summary>
    /// PDF报告章节
    /// </summary>
    public class ReportSection
    {
        public string Title { get; set; } = "";
        public List<ReportBlock> Blocks { get; set; } = new();
    }

    /// <summary>
    /// PDF报告内容块（抽象基类）
    /// </summary>
    public abstract class ReportBlock { }

    /// <summary>
    /// 键值对表格块
    /// </summary>
    public class KeyValueBlock : ReportBlock
    {
        /// <summary>
        /// These defaults become the two column headings when a caller leaves them unset.
        /// </summary>
        public string LabelHeader { get; set; } = "参数";
        public string ValueHeader { get; set; } = "值";
        public List<MetaItem> Items { get; set; } = new();
    }

    /// <summary>
    /// 普通表格块
    /// </summary>
    public class TableBlock : ReportBlock
    {
        public string Caption { get; set; } = "";
        /// <summary>
        /// Headers sets the column count in both renderers, and each row's string array is expected
        /// to match it.
        /// </summary>
        public string[] Headers { get; set; } = Array.Empty<string>();
        public List<string[]> Rows { get; set; } = new();
    }

    /// <summary>
    /// 文本块（支持加粗和段落拆分）
    /// </summary>
    public class TextBlock : ReportBlock
    {
        public string Text { get; set; } = "";
        /// <summary>
        /// Both renderers mark the whole text bold. The PDF template also splits Text on newlines
        /// and wraps it to the page width.
        /// </summary>
        public bool Bold { get; set; } = false;
    }
}
