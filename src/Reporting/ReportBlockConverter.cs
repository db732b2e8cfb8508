/*
 * Lets System.Text.Json store the abstract ReportBlock polymorphically. Write emits an object
 * whose first property, $blockType, holds the runtime class name, followed by that subtype's own
 * fields. Read parses the whole object, picks the concrete class from $blockType and deserializes
 * the raw JSON again as that class. Only the three block classes round-trip; any other name makes
 * Read throw a JsonException.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CounterDrone.Core.Reporting
{
    /// <summary>
    /// ReportBlock 多态 JSON 序列化/反序列化转换器
    /// 使用 $blockType 字段区分 KeyValueBlock / TableBlock / TextBlock
    /// </summary>
    public class ReportBlockConverter : JsonConverter<ReportBlock>
    {
        public override ReportBlock? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Buffering the whole object lets $blockType be found wherever it appears, not only as
            // the first property.
            using var doc = JsonDocument.ParseValue(ref reader);
            var root = doc.RootElement;

            if (!root.TryGetProperty("$blockType", out var typeProp))
                throw new JsonException("缺少 $blockType 字段");

            var typeName = typeProp.GetString();
            var json = root.GetRawText();

            // The nested calls target the concrete classes, which this converter does not handle,
            // so they do not re-enter Read. The extra $blockType property is then ignored under
            // the default handling of unknown members.
            return typeName switch
            {
                nameof(KeyValueBlock) => JsonSerializer.Deserialize<KeyValueBlock>(json, options),
                nameof(TableBlock) => JsonSerializer.Deserialize<TableBlock>(json, options),
                nameof(TextBlock) => JsonSerializer.Deserialize<TextBlock>(json, options),
                _ => throw new JsonException($"未知的 block 类型: {typeName}"),
            };
        }

        public override void Write(Utf8JsonWriter writer, ReportBlock value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString("$blockType", value.GetType().Name);

            switch (value)
            {
                case KeyValueBlock kv:
                    // Property names are written as literal C# names, not through the options'
                    // naming policy.
                    writer.WriteString("LabelHeader", kv.LabelHeader);
                    writer.WriteString("ValueHeader", kv.ValueHeader);
                    writer.WritePropertyName("Items");
                    JsonSerializer.Serialize(writer, kv.Items, options);
                    break;
                case TableBlock tb:
                    writer.WriteString("Caption", tb.Caption);
                    writer.WritePropertyName("Headers");
                    JsonSerializer.Serialize(writer, tb.Headers, options);
                    writer.WritePropertyName("Rows");
                    JsonSerializer.Serialize(writer, tb.Rows, options);
                    break;
                case TextBlock txt:
                    writer.WriteString("Text", txt.Text);
                    writer.WriteBoolean("Bold", txt.Bold);
                    break;
            }

            writer.WriteEndObject();
        }
    }
}
