/*
 * Plays the host for the tests. Each test calls Apply to push rules through the personal setting,
 * Object to build a version of the one object, Send to pass a change to the processor, and Lines
 * to read back the chat's text lines. The type, repository, settings, messages and object id are
 * created once per Host. Compose can run again to get new plug-in parts that see the same stored
 * setting and the same chat.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Data;
using HostStubs;

namespace AttributeHistoryBot.Tests
{
    /// <summary>
    /// Does the host's part: one object type, the services, and the plug-in composed through MEF.
    /// </summary>
    internal class Host
    {
        /// <summary>
        /// The attributes are added to the type, and the type to the repository, before Compose, so
        /// the parts are built over a complete type.
        /// </summary>
        public Host(params ObjectAttribute[] attributes)
        {
            Type.Attributes.AddRange(attributes);
            Repository.Types.Add(Type);
            Compose();
        }

        public ObjectType Type { get; } = new ObjectType { Id = 5, Name = "doc" };

        public ObjectsRepository Repository { get; } = new ObjectsRepository();

        public PersonalSettings Settings { get; } = new PersonalSettings();

        public MessagesRepository Messages { get; } = new MessagesRepository();

        public Guid Id { get; } = Guid.NewGuid();

        public IObjectChangeProcessor Processor { get; private set; }

        public ISettingsFeature2 Feature { get; private set; }

        /// <summary>
        /// Starts a new instance of the plug-in over the same services.
        /// </summary>
        public void Compose()
        {
            // Each call builds a new container, and with it new plug-in parts, while the services
            // passed in below are the same objects every time.
            var container = new CompositionContainer(new AssemblyCatalog(typeof(RulesSerializer).Assembly));
            container.ComposeExportedValue<IObjectsRepository>(Repository);
            container.ComposeExportedValue<IPersonalSettings>(Settings);
            container.ComposeExportedValue<IMessageBuilder>(new MessageBuilder());
            container.ComposeExportedValue<IMessagesRepository>(Messages);
            container.ComposeExportedValue<IAttributeFormatParser>(new AttributeFormatParser());
            Processor = container.GetExportedValue<IObjectChangeProcessor>();
            Feature = container.GetExportedValue<ISettingsFeature2>();
        }

        /// <summary>
        /// The rules are wrapped in a Rules root. SetValue stores the value and pushes it to every
        /// observer subscribed to this key.
        /// </summary>
        public void Apply(string rules) => Settings.SetValue(Feature.Key, "<Rules>" + rules + "</Rules>");

        public DataObject Object(ObjectState state, params (string Name, object Value)[] values)
        {
            // Every version shares Id and DisplayName "Doc 1", so all changes concern one object
            // and one chat, and "Doc 1" becomes the chat's name.
            var obj = new DataObject { Id = Id, DisplayName = "Doc 1", Type = Type };
            obj.ObjectStateInfo.State = state;
            foreach (var (name, value) in values)
            {
                obj.Attributes[name] = value;
            }

            return obj;
        }

        public void Send(DataObject old, DataObject @new) => Processor.ProcessChanges(new[] { new DataObjectChange(old, @new) }, null);

        /// <summary>
        /// Only text messages count. Each is split on line breaks with empty entries dropped, so a
        /// message with two lines gives two entries and a trailing break adds none.
        /// </summary>
        public string[] Lines() => Messages.GetChat(Id).Messages.Where(x => x.Type == MessageType.TextMessage)
            .SelectMany(x => x.Text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)).ToArray();
    }
}
