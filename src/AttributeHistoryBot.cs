/*
 * Reads per-type logging rules from a personal setting and keeps them current as the setting
 * changes. On each object change, it writes one text message to the object's chat listing changed
 * attributes and freeze or unfreeze transitions. The constructor subscribes to the setting and
 * applies its current value. UpdateSettings rebuilds two lookup tables keyed by type id, which
 * ProcessChanges reads. Attribute diffs come from AttrDiffProvider, and the collected lines are
 * sent through AddSystemMessageToObjectChat.
 */
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Ascon.Pilot.SDK.Data;

namespace AttributeHistoryBot
{
    /// <summary>
    /// Logs attribute changes of selected object types into the object's chat.
    /// </summary>
    [Export(typeof(IObjectChangeProcessor))]
    [Export(typeof(ISettingsFeature2))]
    public class AttributeHistoryBot : IObjectChangeProcessor, ISettingsFeature2, IObserver<KeyValuePair<string, string>>
    {
        private readonly IObjectsRepository _repository;
        /// <summary>
        /// Type id to the attributes a rule selected; written only by UpdateSettings and read by
        /// ProcessChanges.
        /// </summary>
        private readonly Dictionary<int, List<IAttribute>> _attributesByTypeId = new Dictionary<int, List<IAttribute>>();
        /// <summary>
        /// Type id to the action names a rule enabled, matched against ActionNames values.
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _actionsByTypeId = new Dictionary<int, HashSet<string>>();
        private readonly IMessageBuilder _messageBuilder;
        private readonly IMessagesRepository _messagesRepository;
        private readonly IAttributeFormatParser _attributeFormatParser;

        [ImportingConstructor]
        public AttributeHistoryBot(IObjectsRepository repository, IPersonalSettings personalSettings,
            IMessageBuilder messageBuilder, IMessagesRepository messagesRepository, IAttributeFormatParser attributeFormatParser)
        {
            _repository = repository;
            _messageBuilder = messageBuilder;
            _messagesRepository = messagesRepository;
            _attributeFormatParser = attributeFormatParser;
            // Subscribing and then applying the current value fills the tables at construction and
            // rebuilds them on later updates.
            personalSettings.SubscribeSetting(Key).Subscribe(this);
            UpdateSettings(personalSettings.GetPersonalSettingValue(Key));
        }

        public bool ProcessChanges(IEnumerable<DataObjectChange> changes, IObjectModifier modifier)
        {
            // Changes with no previous state are skipped, since there is nothing to compare
            // against.
            foreach (var c in changes.Where(x => x.Old != null))
            {
                var sb = new StringBuilder();

                if (_attributesByTypeId.TryGetValue(c.New.Type.Id, out var attributes))
                {
                    foreach (var attr in attributes)
                    {
                        // An absent attribute leaves the value null, and CalcDiff returns no diff
                        // when both sides are null.
                        c.Old.Attributes.TryGetValue(attr.Name, out var oldValue);
                        c.New.Attributes.TryGetValue(attr.Name, out var newValue);

                        var diff = AttrDiffProvider.CalcDiff(oldValue, newValue, attr, _attributeFormatParser, _repository);
                        if (diff != null)
                        {
                            // A numerator diff has a null OldValue, so its line drops the " c old"
                            // part; old "A" and new "B" give "Изменил(а) Title c A на B".
                            var oldText = diff.OldValue != null ? $" c {diff.OldValue}" : null;
                            sb.AppendLine($"Изменил(а) {attr.Title}{oldText} на {diff.NewValue}");
                        }
                    }
                }

                if (_actionsByTypeId.TryGetValue(c.New.Type.Id, out var actions))
                {
                    // Only a change from not frozen to frozen is logged; an object that stays
                    // frozen adds nothing.
                    if (actions.Contains(ActionNames.Freeze) && !IsFrozen(c.Old) && IsFrozen(c.New))
                    {
                        sb.AppendLine("Заморозил(а) элемент");
                    }

                    if (actions.Contains(ActionNames.Unfreeze) && IsFrozen(c.Old) && !IsFrozen(c.New))
                    {
                        sb.AppendLine("Разморозил(а) элемент");
                    }
                }

                if (sb.Length > 0)
                {
                    // The returned task is not awaited, so sending finishes after ProcessChanges
                    // has returned.
                    AddSystemMessageToObjectChat(c.New, sb.ToString());
                }
            }

            // Returns true whether or not any message was produced.
            return true;
        }

        private bool IsFrozen(Ascon.Pilot.SDK.IDataObject obj)
            => obj.ObjectStateInfo.State == ObjectState.Frozen;

        private async Task AddSystemMessageToObjectChat(Ascon.Pilot.SDK.IDataObject obj, string messageText)
        {
            // A chat with no last message is treated as not yet created, so the creation and
            // relation messages are sent before the text.
            if ((await _messagesRepository.LoadChatAsync(obj.Id)).LastMessageId == null)
            {
                var createChatMessageBuilder = _messageBuilder
                    .CreateMessage(MessageType.ChatCreation, obj.Id)
                    .AddChatCreationData(obj.DisplayName, string.Empty, ChatKind.ObjectRelated);

                await _messagesRepository.SendMessageAsync(createChatMessageBuilder.Message);

                var addRelationMessageBuilder = _messageBuilder
                    .CreateMessage(MessageType.ChatRelation, obj.Id)
                    .AddChatRelation(ChatRelationType.Relation, obj.Id);

                await _messagesRepository.SendMessageAsync(addRelationMessageBuilder.Message);
            }

            var chatMessageBuilder = _messageBuilder.CreateMessage(MessageType.TextMessage, obj.Id);
            chatMessageBuilder.AddText(messageText, true);
            await _messagesRepository.SendMessageAsync(chatMessageBuilder.Message);
        }

        #region ISettingsFeature2 implementation

        public void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
        }

        public string Key => "AttributeHistoryBot-8D68B8C6-AD18-4F10-A964-CB737249A049";

        public string Title => "Настройки журналирования изменения атрибутов";

        public FrameworkElement Editor => null;

        /// <summary>
        /// An empty value is accepted and means no rules; any other value must deserialize as the
        /// rules XML.
        /// </summary>
        public bool IsValid(string settingsItemValue) => string.IsNullOrEmpty(settingsItemValue) || RulesSerializer.IsValid(settingsItemValue);

        #endregion

        /// <summary>
        /// Builds the type/attributes lookup tables from the XML settings value.
        /// </summary>
        private void UpdateSettings(string value)
        {
            // Clearing first means a rule removed from the setting stops logging at once.
            _attributesByTypeId.Clear();
            _actionsByTypeId.Clear();
            var rules = RulesSerializer.Deserialize(value);
            foreach (var rule in rules)
            {
                var type = _repository.GetType(rule.Type);
                if (type != null && type.Id != -1)
                {
                    if (rule.Attributes.Any())
                    {
                        // Only names that exist on the type are kept. A later rule for the same
                        // type replaces the earlier entry.
                        _attributesByTypeId[type.Id] = type.Attributes.Where(x => rule.Attributes.Contains(x.Name)).ToList();
                    }

                    if (rule.Actions.Any())
                    {
                        _actionsByTypeId[type.Id] = new HashSet<string>(rule.Actions);
                    }
                }
            }
        }

        #region IObserver<KeyValuePair<string, string>> implementation

        public void OnNext(KeyValuePair<string, string> value)
        {
            // Notifications for other setting keys are ignored.
            if (value.Key != Key)
            {
                return;
            }

            UpdateSettings(value.Value);
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        #endregion
    }
}
