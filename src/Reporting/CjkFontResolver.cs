/*
 * Gives PdfSharpCore a single font loaded from disk. Register checks the path, reads the whole
 * file into memory and installs the resolver for the whole process. From then on, every typeface
 * and font request is answered with that one family name and those same bytes, whatever family or
 * style is asked for.
 */
using System;
using System.IO;
using PdfSharpCore.Fonts;

namespace CounterDrone.Core.Reporting
{
    /// <summary>
    /// 手动初始化字体解析器 — 直接从文件系统加载字体
    /// </summary>
    public sealed class CjkFontResolver : IFontResolver
    {
        private readonly byte[] _fontData;
        private readonly string _familyName;

        /// <summary>
        /// 注册字体（仅首次注册生效）
        /// </summary>
        public static void Register(string fontPath, string familyName)
        {
            if (string.IsNullOrEmpty(fontPath))
                throw new ArgumentException("字体路径不能为空", nameof(fontPath));
            if (!File.Exists(fontPath))
                throw new FileNotFoundException($"字体文件不存在: {fontPath}", fontPath);

            // The path is checked on every call, but once a resolver of this type is installed, a
            // later call with another file or family changes nothing.
            if (GlobalFontSettings.FontResolver is not CjkFontResolver)
                GlobalFontSettings.FontResolver = new CjkFontResolver(fontPath, familyName);
        }

        private CjkFontResolver(string fontPath, string familyName)
        {
            _fontData = File.ReadAllBytes(fontPath);
            _familyName = familyName;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            => new FontResolverInfo(_familyName);

        public byte[] GetFont(string faceName) => _fontData;

        public string DefaultFontName => _familyName;
    }
}
