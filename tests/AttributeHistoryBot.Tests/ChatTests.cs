/*
 * Drives the plug-in through Host, which holds one object type named doc, and checks what reaches
 * that object's chat. Each test applies rules as XML and sends pairs of old and new versions of
 * the same object. It then compares either the chat's text lines or its message kinds with fixed
 * expectations. The cases cover how each attribute type is rendered, filtering by rule and by
 * type, the freeze and unfreeze actions, how the chat is first created, and changes that must post
 * nothing.
 */
using System;
using System.Globalization;
using System.Linq;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Data;
using HostStubs;
using Xunit;

namespace AttributeHistoryBot.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// The Title is the upper-cased name, so an attribute "st" appears as "ST" in the expected
        /// lines.
        /// </summary>
        private static ObjectAttribute Attr(string name, AttributeType type, string configuration = null)
            => new ObjectAttribute { Name = name, Title = name.ToUpperInvariant(), Type = type, Configuration = configuration };

        [Fact]
        public void Changed_attributes_of_each_kind_go_to_the_chat()
        {
            // Attributes whose configuration has no Culture follow this culture. That is why M
            // with N2 is expected as "1,50" and DAY as "01.12.2026", while D, whose configuration
            // names en-US, is expected as "1,234.5".
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
            var host = new Host(Attr("s", AttributeType.String), Attr("n", AttributeType.Numerator),
                Attr("st", AttributeType.UserState), Attr("i", AttributeType.Integer, "Format=D3"),
                Attr("d", AttributeType.Double, "Format=N1;Culture=en-US"), Attr("m", AttributeType.Decimal, "Format=N2"),
                Attr("dt", AttributeType.DateTime, "Format=yyyy-MM-dd"), Attr("day", AttributeType.DateTime),
                Attr("b", AttributeType.Boolean), Attr("ou", AttributeType.OrgUnit));
            Guid draft = Guid.NewGuid(), approved = Guid.NewGuid();
            host.Repository.UserStates.Add(new UserState { Id = draft, Title = "Draft" });
            host.Repository.UserStates.Add(new UserState { Id = approved, Title = "Approved" });
            host.Repository.Units[1] = new OrganisationUnit { Title = "Engineer" };
            host.Repository.People[1] = new Person { DisplayName = "Petrov" };
            host.Repository.Units[2] = new OrganisationUnit { Title = "Clerk" };
            // The rule lists all ten attributes, so each one that changes should give a line.
            host.Apply("<Rule Type='doc' Attrs='s,n,st,i,d,m,dt,day,b,ou'/>");

            // Every attribute differs between the two versions. For example, i goes from 7 to 12
            // and, with Format=D3, is expected as 007 and 012. ou goes from units [1] to [1, 2];
            // unit 1 has a person, so it shows Petrov, and unit 2 has none, so it shows its title
            // Clerk.
            host.Send(host.Object(ObjectState.None, ("s", "a"), ("n", "N-1"), ("st", draft), ("i", 7), ("d", 1234.5),
                    ("m", 1.5m), ("dt", new DateTime(2026, 1, 2)), ("day", new DateTime(2026, 12, 1)), ("b", false), ("ou", new[] { 1 })),
                host.Object(ObjectState.None, ("s", "b"), ("n", "N-2"), ("st", approved), ("i", 12), ("d", 0.5),
                    ("m", 2m), ("dt", new DateTime(2026, 3, 4)), ("day", new DateTime(2026, 12, 20)), ("b", true), ("ou", new[] { 1, 2 })));

            // The order matches the order in which both the type and the rule list the attributes.
            // Numerator N is expected with no old value. A Boolean is expected as "[ ]" or "[v]".
            // Several org units are expected joined by a comma with no space.
            Assert.Equal(new[]
            {
                "Изменил(а) S c a на b",
                "Изменил(а) N на N-2",
                "Изменил(а) ST c Draft на Approved",
                "Изменил(а) I c 007 на 012",
                "Изменил(а) D c 1,234.5 на 0.5",
                "Изменил(а) M c 1,50 на 2,00",
                "Изменил(а) DT c 2026-01-02 на 2026-03-04",
                "Изменил(а) DAY c 01.12.2026 на 20.12.2026",
                "Изменил(а) B c [ ] на [v]",
                "Изменил(а) OU c Petrov на Petrov,Clerk"
            }, host.Lines());
        }

        [Fact]
        public void Only_changed_attributes_that_the_rule_and_the_type_have_give_lines()
        {
            // The type has s, t, u and ou, while the rule names s, t, missing and ou. Only
            // attributes in both can be reported.
            var host = new Host(Attr("s", AttributeType.String), Attr("t", AttributeType.String), Attr("u", AttributeType.String),
                Attr("ou", AttributeType.OrgUnit));
            host.Apply("<Rule Type='doc' Attrs='s,t,missing,ou'/>");

            // s is unchanged. t is absent before, so its line has no "c" part. u changes but is
            // not in the rule. missing is not in the type. ou holds equal contents in two distinct
            // arrays and is expected to give no line.
            host.Send(host.Object(ObjectState.None, ("s", "a"), ("u", "x"), ("missing", "x"), ("ou", new[] { 1 })),
                host.Object(ObjectState.None, ("s", "a"), ("t", "added"), ("u", "y"), ("missing", "y"), ("ou", new[] { 1 })));

            Assert.Equal(new[] { "Изменил(а) T на added" }, host.Lines());
        }

        [Fact]
        public void Freeze_and_unfreeze_go_to_the_chat()
        {
            // A type with no attributes is enough here, because only the frozen state changes.
            var host = new Host();
            host.Apply("<Rule Type='doc' Actions='freeze,unfreeze'/>");

            // None to None is not a transition, so this send is expected to add nothing.
            host.Send(host.Object(ObjectState.None), host.Object(ObjectState.None));
            host.Send(host.Object(ObjectState.None), host.Object(ObjectState.Frozen));
            host.Send(host.Object(ObjectState.Frozen), host.Object(ObjectState.None));

            Assert.Equal(new[] { "Заморозил(а) элемент", "Разморозил(а) элемент" }, host.Lines());
        }

        [Fact]
        public void Only_a_listed_action_on_a_transition_is_reported()
        {
            var host = new Host();
            host.Apply("<Rule Type='doc' Actions='freeze'/>");

            // The rule lists only freeze. Frozen to Frozen and the unfreeze transition from Frozen
            // to None give nothing, and only the last send gives a line.
            host.Send(host.Object(ObjectState.Frozen), host.Object(ObjectState.Frozen));
            host.Send(host.Object(ObjectState.Frozen), host.Object(ObjectState.None));
            host.Send(host.Object(ObjectState.None), host.Object(ObjectState.Frozen));

            Assert.Equal(new[] { "Заморозил(а) элемент" }, host.Lines());
        }

        [Fact]
        public void First_message_creates_the_chat_and_its_relation()
        {
            var host = new Host();
            host.Apply("<Rule Type='doc' Actions='freeze,unfreeze'/>");

            // Two text messages are expected, preceded by one creation message and one relation
            // message. The chat is named after the object's DisplayName.
            host.Send(host.Object(ObjectState.None), host.Object(ObjectState.Frozen));
            host.Send(host.Object(ObjectState.Frozen), host.Object(ObjectState.None));

            // GetChat creates an empty chat for an unknown id, so this lookup cannot fail.
            var chat = host.Messages.GetChat(host.Id);
            Assert.Equal(new[] { MessageType.ChatCreation, MessageType.ChatRelation, MessageType.TextMessage, MessageType.TextMessage },
                chat.Messages.Select(x => x.Type));
            Assert.Equal("Doc 1", chat.Name);
            Assert.Equal(ChatKind.ObjectRelated, chat.Kind);
            Assert.Equal(new[] { host.Id }, chat.RelatedObjectIds);
        }

        [Fact]
        public void New_objects_and_rules_for_unknown_types_give_no_message()
        {
            var host = new Host(Attr("s", AttributeType.String));
            // The rule for "nope" names a type the repository lacks. The doc rule lists no
            // attributes, only freeze.
            host.Apply("<Rule Type='nope' Attrs='s'/><Rule Type='doc' Actions='freeze'/>");

            // With no old version, nothing is expected, even though the new version is frozen.
            host.Send(null, host.Object(ObjectState.Frozen, ("s", "a")));
            host.Send(host.Object(ObjectState.None, ("s", "a")), host.Object(ObjectState.None, ("s", "b")));

            // Not even a creation message is expected, so no chat is started when there is no text
            // to post.
            Assert.Empty(host.Messages.GetChat(host.Id).Messages);
        }
    }
}
