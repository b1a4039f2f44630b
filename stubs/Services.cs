// Stand-in for the host's services and the objects they hand out: small in-memory versions that
// do the work which the plug-in asks of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Data;

namespace HostStubs
{
    public class DataObject : IDataObject
    {
        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        public IType Type { get; set; }

        public IDictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();

        public ObjectStateInfo ObjectStateInfo { get; set; } = new ObjectStateInfo();
    }

    public class ObjectType : IType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<IAttribute> Attributes { get; } = new List<IAttribute>();

        IEnumerable<IAttribute> IType.Attributes => Attributes;
    }

    public class ObjectAttribute : IAttribute
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public AttributeType Type { get; set; }

        public string Configuration { get; set; }
    }

    public class UserState : IUserState
    {
        public Guid Id { get; set; }

        public string Title { get; set; }
    }

    public class OrganisationUnit : IOrganisationUnit
    {
        public string Title { get; set; }
    }

    public class Person : IPerson
    {
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Types found by name, user states, org units and the person on each unit.
    /// </summary>
    public class ObjectsRepository : IObjectsRepository
    {
        public List<IType> Types { get; } = new List<IType>();

        public List<IUserState> UserStates { get; } = new List<IUserState>();

        public Dictionary<int, IOrganisationUnit> Units { get; } = new Dictionary<int, IOrganisationUnit>();

        public Dictionary<int, IPerson> People { get; } = new Dictionary<int, IPerson>();

        public IType GetType(string name) => Types.FirstOrDefault(x => x.Name == name);

        public IEnumerable<IUserState> GetUserStates() => UserStates;

        public IOrganisationUnit GetOrganisationUnit(int id) => Units.TryGetValue(id, out var unit) ? unit : null;

        public IPerson GetPersonOnOrganizationUnit(int id) => People.TryGetValue(id, out var person) ? person : null;
    }

    /// <summary>
    /// A value per key; storing a value notifies that key's subscribers.
    /// </summary>
    public class PersonalSettings : IPersonalSettings
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public IObservable<KeyValuePair<string, string>> SubscribeSetting(string key) => new Subscription(this, key);

        public string GetPersonalSettingValue(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void SetValue(string key, string value)
        {
            _values[key] = value;
            foreach (var subscription in _subscriptions.Where(x => x.Key == key).ToList())
            {
                subscription.Observer.OnNext(new KeyValuePair<string, string>(key, value));
            }
        }

        private class Subscription : IObservable<KeyValuePair<string, string>>, IDisposable
        {
            private readonly PersonalSettings _settings;

            public Subscription(PersonalSettings settings, string key)
            {
                _settings = settings;
                Key = key;
            }

            public string Key { get; }

            public IObserver<KeyValuePair<string, string>> Observer { get; private set; }

            public IDisposable Subscribe(IObserver<KeyValuePair<string, string>> observer)
            {
                Observer = observer;
                _settings._subscriptions.Add(this);
                return this;
            }

            public void Dispose() => _settings._subscriptions.Remove(this);
        }
    }

    /// <summary>
    /// Each CreateMessage starts a new message, which the Add… calls fill.
    /// </summary>
    public class MessageBuilder : IMessageBuilder
    {
        public Message Message { get; private set; }

        public IMessageBuilder CreateMessage(MessageType type, Guid chatId)
            => new MessageBuilder { Message = new Message { Type = type, ChatId = chatId } };

        public IMessageBuilder AddChatCreationData(string name, string description, ChatKind kind)
        {
            Message.ChatName = name;
            Message.ChatKind = kind;
            return this;
        }

        public IMessageBuilder AddChatRelation(ChatRelationType type, Guid objectId)
        {
            Message.RelatedObjectId = objectId;
            return this;
        }

        public IMessageBuilder AddText(string text, bool isSystem)
        {
            Message.Text = text;
            return this;
        }
    }

    /// <summary>
    /// Chats in memory by id; both calls complete at once.
    /// </summary>
    public class MessagesRepository : IMessagesRepository
    {
        private readonly Dictionary<Guid, Chat> _chats = new Dictionary<Guid, Chat>();

        public Chat GetChat(Guid chatId)
        {
            if (!_chats.TryGetValue(chatId, out var chat))
            {
                chat = _chats[chatId] = new Chat();
            }

            return chat;
        }

        public Task<Chat> LoadChatAsync(Guid chatId) => Task.FromResult(GetChat(chatId));

        public Task SendMessageAsync(Message message)
        {
            var chat = GetChat(message.ChatId);
            if (message.Type == MessageType.ChatCreation)
            {
                chat.Name = message.ChatName;
                chat.Kind = message.ChatKind;
            }
            else if (message.Type == MessageType.ChatRelation)
            {
                chat.RelatedObjectIds.Add(message.RelatedObjectId);
            }

            chat.Messages.Add(message);
            chat.LastMessageId = message.Id;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reads the format and the culture from configuration text such as "Format=N2;Culture=ru-RU".
    /// </summary>
    public class AttributeFormatParser : IAttributeFormatParser
    {
        public string GetAttributeFormat(string configuration) => Read(configuration, "Format");

        public string GetAttributeFormatCulture(string configuration) => Read(configuration, "Culture");

        private static string Read(string configuration, string name)
            => (configuration ?? string.Empty).Split(';')
                .Select(x => x.Split(new[] { '=' }, 2))
                .Where(x => x.Length == 2 && x[0].Trim() == name)
                .Select(x => x[1].Trim())
                .FirstOrDefault();
    }
}
