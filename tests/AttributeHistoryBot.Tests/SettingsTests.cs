/*
 * Checks the setting the plug-in offers and how changes to it take effect. The setting must have a
 * non-empty key and title, and IsValid must accept empty, null and well-formed Rules XML but
 * reject truncated XML or another root. A stored change must take effect for the next object
 * change, both in the running parts and in parts composed afterwards.
 */
using System;
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using HostStubs;
using Xunit;

namespace AttributeHistoryBot.Tests
{
    public class SettingsTests
    {
        [Theory]
        [InlineData("", true)]
        [InlineData(null, true)]
        [InlineData("<Rules><Rule Type='doc' Attrs='a,b' Actions='freeze'/></Rules>", true)]
        [InlineData("<Rules><Rule Type='doc'", false)]
        [InlineData("<Other/>", false)]
        public void Setting_is_offered_with_its_validation(string value, bool valid)
        {
            var feature = new Host().Feature;

            Assert.False(string.IsNullOrEmpty(feature.Key));
            Assert.False(string.IsNullOrEmpty(feature.Title));
            Assert.Equal(valid, feature.IsValid(value));
        }

        [Fact]
        public void Changed_setting_applies_at_once()
        {
            var host = new Host(new ObjectAttribute { Name = "s", Title = "S" }, new ObjectAttribute { Name = "t", Title = "T" });
            host.Apply("<Rule Type='doc' Attrs='s' Actions='freeze'/>");
            // The empty setting clears the rules that the previous line applied.
            host.Apply("");
            ((IObserver<KeyValuePair<string, string>>)host.Processor).OnNext(
                new KeyValuePair<string, string>("other", "<Rules><Rule Type='doc' Attrs='s' Actions='freeze'/></Rules>"));
            // Neither the empty setting nor the value pushed under another key restores rules, so
            // this freeze with a change to s gives no line.
            host.Send(host.Object(ObjectState.None, ("s", "a")), host.Object(ObjectState.Frozen, ("s", "b")));

            host.Apply("<Rule Type='doc' Attrs='t'/>");
            host.Send(host.Object(ObjectState.None, ("t", "a")), host.Object(ObjectState.None, ("t", "b")));
            // New parts are composed over the same settings. The b-to-c line then shows that they
            // pick up the rules already stored.
            host.Compose();
            host.Send(host.Object(ObjectState.None, ("t", "b")), host.Object(ObjectState.None, ("t", "c")));

            Assert.Equal(new[] { "Изменил(а) T c a на b", "Изменил(а) T c b на c" }, host.Lines());
        }
    }
}
