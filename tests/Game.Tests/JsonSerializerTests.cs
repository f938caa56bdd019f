/*
 * Tests JsonSerializer's text form in both directions: trees built with add, addObject and
 * addArray, written compact or indented, read back by createFromText, and null returned for
 * malformed text. reparse sends a tree through the indented writer and then the parser, so one
 * check covers both. A separate test runs SerializerHelper's float-array text under a
 * decimal-comma culture.
 */
using ni.serialization;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The JSON text that every data file and save goes through, read and written by
    /// JsonSerializer. serializeWithIndent("    ") is the layout serialize() writes, without its
    /// debug logging.
    /// </summary>
    public class JsonSerializerTests
    {
        private static JsonSerializer reparse(JsonSerializer serializer)
        {
            JsonSerializer copy = JsonSerializer.createFromText(serializer.serializeWithIndent("    "));
            Assert.NotNull(copy);
            return copy;
        }

        [Fact]
        public void NestedObjectsAndArraysRoundTripInKeyOrder()
        {
            JsonSerializer root = new JsonSerializer();
            root.add("name", "level");
            JsonSerializer inner = root.addObject("inner");
            inner.add("flag", true);
            inner.add("count", 3);
            JsonSerializer.Array items = root.addArray("items");
            items.addItem().add("id", 1);
            JsonSerializer second = items.addItem();
            second.add("id", 2);
            second.addArray("empty");
            second.addObject("none");
            root.add("last", false);

            // The compact form has no spaces and keeps keys in insertion order, and an empty array
            // and object are written as [] and {}.
            Assert.Equal(
                "{\"name\":\"level\",\"inner\":{\"flag\":true,\"count\":3},"
                + "\"items\":[{\"id\":1},{\"id\":2,\"empty\":[],\"none\":{}}],\"last\":false}",
                root.serializeWithoutIndent());

            string pretty = root.serializeWithIndent("    ");
            // The indented form adds one indent per nesting level, puts " : " between a key and
            // its value, and ends lines with "\n" alone.
            Assert.StartsWith("{\n    \"name\" : \"level\",\n    \"inner\" : {\n        \"flag\" : true,", pretty);
            Assert.EndsWith("\n    \"last\" : false\n}", pretty);

            JsonSerializer copy = reparse(root);
            Assert.Equal(new[] { "name", "inner", "items", "last" }, copy.getKeys());
            Assert.Equal("level", copy.getString("name"));
            Assert.True(copy.getObject("inner").getBool("flag"));
            Assert.Equal(3, copy.getObject("inner").getInt("count"));
            JsonSerializer.Array copiedItems = copy.getJsonSerializerArray("items");
            Assert.Equal(2, copiedItems.size());
            Assert.Equal(2, copiedItems.getItem(1).getInt("id"));
            Assert.Equal(0, copiedItems.getItem(1).getJsonSerializerArray("empty").size());
            // Writing the reparsed copy gives the same text, so parsing neither reorders keys nor
            // changes values.
            Assert.Equal(pretty, copy.serializeWithIndent("    "));
        }

        [Fact]
        public void NumbersAreReadAndWrittenExactly()
        {
            JsonSerializer written = new JsonSerializer();
            written.add("int", 7);
            // 9007199254740993 is 2^53 + 1, the first integer a double cannot hold exactly, so the
            // value is only written back exactly if it never passes through a double.
            written.add("long", 9007199254740993L);
            written.add("neg", -3L);
            // 0.1f must be written as "0.1", the shortest text that reads back as the same float,
            // not as its longer double expansion.
            written.add("float", 0.1f);
            written.add("double", -2.5);
            Assert.Equal("{\"int\":7,\"long\":9007199254740993,\"neg\":-3,\"float\":0.1,\"double\":-2.5}",
                written.serializeWithoutIndent());
            JsonSerializer back = reparse(written);
            Assert.Equal(0.1f, back.getFloat("float"));
            Assert.Equal("{\"int\":7,\"long\":9007199254740993,\"neg\":-3,\"float\":0.1,\"double\":-2.5}",
                back.serializeWithoutIndent());

            JsonSerializer read = JsonSerializer.createFromText(
                "{ \"i\" : 42, \"n\" : -17, \"z\" : 0, \"f\" : -0.25, \"e\" : 1.5e3, \"E\" : -2E-2, \"p\" : 1e+2 }");
            Assert.Equal(42, read.getInt("i"));
            Assert.Equal(-17, read.getInt("n"));
            // The default of 5 is ignored because the key is present, even though its value is 0.
            Assert.Equal(0, read.getInt("z", 5));
            Assert.Equal(-0.25f, read.getFloat("f"));
            Assert.Equal(1500f, read.getFloat("e"));
            // -2E-2 is -0.02, compared to 12 decimal places, and 1e+2 is read as the int 100.
            Assert.Equal(-0.02, read.getDouble("E"), 12);
            Assert.Equal(100, read.getInt("p"));
        }

        [Fact]
        public void StringEscapesAreDecodedAndWritten()
        {
            JsonSerializer read = JsonSerializer.createFromText(
                "{\"s\":\"q\\\"b\\\\s\\/l\\nn\\tt\\u0041\\u00e9\\uD83D\\uDE00\"}");
            Assert.Equal("q\"b\\s/l\nn\tt" + "A\u00e9\U0001F600", read.getString("s"));

            JsonSerializer written = new JsonSerializer();
            written.add("s", "q\"b\\s\nn\r\u0001 \u00e9");
            // The quote, backslash, \n, \r and the control character U+0001 are escaped, while the
            // space and é are written as they are.
            Assert.Equal("{\"s\":\"q\\\"b\\\\s\\nn\\r\\u0001 \u00e9\"}", written.serializeWithoutIndent());
            Assert.Equal("q\"b\\s\nn\r\u0001 \u00e9", reparse(written).getString("s"));
        }

        [Fact]
        public void AFloatArrayWrittenOnAMachineWithADecimalCommaReadsBackTheSame()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // ru-RU uses a comma as its decimal separator, so writer and reader must agree on the
            // separator whatever the current culture. The culture is restored in finally because
            // CurrentCulture belongs to the thread and would otherwise leak into later tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                string text = SerializerHelper.stringFromArray(new[] { 1.5f, 0.25f });

                Assert.Equal(new[] { 1.5f, 0.25f }, SerializerHelper.floatArrayFromString(text));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Each case breaks one rule: the text is empty, or a brace or bracket is left open, a
        /// value, colon or comma is missing, there is a trailing comma, a string is unclosed or
        /// holds a raw line break, an escape is unknown or not hex, a number has a leading zero or
        /// nothing after its point or minus, a literal is misspelled, or text follows the root.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("{\"a\":1")]
        [InlineData("{\"a\":}")]
        [InlineData("{\"a\":1,}")]
        [InlineData("{\"a\" 1}")]
        [InlineData("{\"a\":1 \"b\":2}")]
        [InlineData("{\"a\":[1,2}")]
        [InlineData("{\"a\":\"open}")]
        [InlineData("{\"a\":\"line\nbreak\"}")]
        [InlineData("{\"a\":\"\\q\"}")]
        [InlineData("{\"a\":\"\\u12G4\"}")]
        [InlineData("{\"a\":01}")]
        [InlineData("{\"a\":1.}")]
        [InlineData("{\"a\":-}")]
        [InlineData("{\"a\":tru}")]
        [InlineData("{\"a\":1} x")]
        public void MalformedTextGivesNoSerializer(string text)
        {
            Assert.Null(JsonSerializer.createFromText(text));
        }
    }
}
