/*
 * Checks that RulesSerializer writes rules to XML, joining attribute and action names with commas
 * in Attrs and Actions. It also checks that the same list reads back in the same order.
 */
using System.Collections.Generic;
using AttributeHistoryBot;
using Xunit;

namespace AttributeHistoryBot.Tests
{
    public class RulesSerializerTests
    {
        [Fact]
        public void Rules_round_trip_through_xml()
        {
            var rules = new List<Rule>
            {
                new Rule { Type = "document", Attributes = { "name", "date" }, Actions = { "freeze", "unfreeze" } },
                new Rule { Type = "folder", Attributes = { "title" } }
            };

            var xml = RulesSerializer.Serialize(rules);
            var read = RulesSerializer.Deserialize(xml);

            // The exact element text is expected, including the double quotes and the space before
            // "/>".
            Assert.Contains("<Rule Type=\"document\" Attrs=\"name,date\" Actions=\"freeze,unfreeze\" />", xml);
            Assert.Equal(2, read.Count);
            Assert.Equal("document", read[0].Type);
            Assert.Equal(new[] { "name", "date" }, read[0].Attributes);
            Assert.Equal(new[] { "freeze", "unfreeze" }, read[0].Actions);
            Assert.Equal("folder", read[1].Type);
            Assert.Equal(new[] { "title" }, read[1].Attributes);
            // A rule written without actions reads back with an empty list rather than null.
            Assert.Empty(read[1].Actions);
        }
    }
}
