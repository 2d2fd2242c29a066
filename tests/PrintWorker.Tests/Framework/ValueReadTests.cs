/*
 * Checks how HashMap and EntityRequest turn JSON values into typed reads. It also checks which
 * default each read falls back to when a key is missing, null or of the wrong kind.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Xunit;

namespace PrintWorker.Tests.Framework
{
    public class ValueReadTests
    {
        [Fact]
        public void HashMapReadsJsonValuesAndFallsBackToDefaults()
        {
            HashMap map = UtilJson.DeserializeToHashMap(
                "{\"s\":\"abc\",\"i\":3,\"f\":\"1.5\",\"b\":true,\"bs\":\"0\",\"n\":null,\"o\":{\"x\":7},\"a\":[1,2]}");

            Assert.Equal("abc", map.GetString("s"));
            Assert.Equal(3, map.GetInt("i"));
            Assert.Equal(1.5f, map.GetFloat("f"));
            Assert.True(map.GetBool("b"));
            // The string "0" reads as false; the default of true shows that the value was parsed
            // and not merely absent.
            Assert.False(map.GetBool("bs", true));
            // An object read as a string gives its JSON text.
            Assert.Equal("{\"x\":7}", map.GetString("o"));
            Assert.Equal(7, map.GetHashMap("o").GetInt("x"));
            Assert.Equal(2, map.GetArrayList("a").Count);

            Assert.Equal("d", map.GetString("n", "d"));
            Assert.Null(map.GetString("missing", null));
            // A string that is not a number gives the default instead of throwing.
            Assert.Equal(-1, map.GetInt("s", -1));
            Assert.Equal(-1314159f, map.GetFloat("missing", -1314159f));
            Assert.True(map.GetBool("missing", true));
        }

        [Fact]
        public void EntityRequestReadsTheLiveDictionary()
        {
            Dictionary<string, object> data = JsonSerializer.Deserialize<Dictionary<string, object>>(
                "{\"copies\":\"2\",\"print\":false,\"color\":\"#FF0000\",\"data\":{\"k\":[1]}}");
            // EntityRequest reads straight from this dictionary, whose values System.Text.Json
            // left as JsonElement.
            EntityRequest req = new EntityRequest(data);

            // A number sent as a string, like "2", still reads as an int.
            Assert.Equal(2, req.GetInt("copies", 0));
            Assert.False(req.GetBool("print", true));
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), req.GetColor("color").ToArgb());
            Assert.Equal(Color.Empty, req.GetColor("missing"));
            Assert.Equal(JsonValueKind.Object, req.GetJsonElement("data").ValueKind);
            Assert.Equal(JsonValueKind.Undefined, req.GetJsonElement("missing").ValueKind);

            // Values written back as plain strings are parsed as JSON; SetString is seen by later reads.
            data["data"] = "[1,2,3]";
            req.SetString("printerName", "P1");
            Assert.Equal(3, req.GetJsonElement("data").GetArrayLength());
            // A new EntityRequest over the same dictionary sees P1, so SetString writes into data
            // itself.
            Assert.Equal("P1", new EntityRequest(data).GetString("printerName", ""));
            data["data"] = "not json";
            // Text that does not parse as JSON reads as an undefined element rather than throwing.
            Assert.Equal(JsonValueKind.Undefined, req.GetJsonElement("data").ValueKind);
        }
    }
}
