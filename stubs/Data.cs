// Stand-in for the host SDK's messaging types: only what the plug-in uses and the stand-in
// services read.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ascon.Pilot.SDK.Data
{
    public enum MessageType
    {
        TextMessage,
        ChatCreation,
        ChatRelation
    }

    public enum ChatKind
    {
        ObjectRelated
    }

    public enum ChatRelationType
    {
        Relation
    }

    public interface IMessageBuilder
    {
        IMessageBuilder CreateMessage(MessageType type, Guid chatId);

        IMessageBuilder AddChatCreationData(string name, string description, ChatKind kind);

        IMessageBuilder AddChatRelation(ChatRelationType type, Guid objectId);

        IMessageBuilder AddText(string text, bool isSystem);

        Message Message { get; }
    }

    public interface IMessagesRepository
    {
        Task<Chat> LoadChatAsync(Guid chatId);

        Task SendMessageAsync(Message message);
    }

    /// <summary>
    /// A message: its kind, its chat, and what the Add… calls put into it.
    /// </summary>
    public class Message
    {
        public Guid Id { get; } = Guid.NewGuid();

        public MessageType Type { get; set; }

        public Guid ChatId { get; set; }

        public string Text { get; set; }

        public string ChatName { get; set; }

        public ChatKind ChatKind { get; set; }

        public Guid RelatedObjectId { get; set; }
    }

    /// <summary>
    /// A chat and the messages sent to it.
    /// </summary>
    public class Chat
    {
        public string Name { get; set; }

        public ChatKind Kind { get; set; }

        public List<Guid> RelatedObjectIds { get; } = new List<Guid>();

        public List<Message> Messages { get; } = new List<Message>();

        public Guid? LastMessageId { get; set; }
    }
}
