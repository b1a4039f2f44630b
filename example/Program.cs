// The host's part, and no more: one object type, the plug-in composed through MEF, a rules setting
// handed to it as the settings dialog would, and changes of one object; then the object's chat.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Data;
using HostStubs;

// Both cultures are fixed so the output does not depend on the machine. Attributes whose
// configuration names no Culture, such as weight here, follow this culture, as ChatTests expects
// "1,50" for N2 under ru-RU.
CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");

// An object stores only a state's Id. ChatTests expects the chat line to show the state's Title
// instead.
var draft = new UserState { Id = Guid.NewGuid(), Title = "Черновик" };
var approved = new UserState { Id = Guid.NewGuid(), Title = "Согласован" };
// Rules refer to a type by this Name, and ObjectsRepository.GetType finds it by an exact match of
// the name.
var type = new ObjectType { Id = 1, Name = "document" };
type.Attributes.Add(new ObjectAttribute { Name = "name", Title = "Наименование", Type = AttributeType.String });
type.Attributes.Add(new ObjectAttribute { Name = "number", Title = "Номер", Type = AttributeType.Numerator });
type.Attributes.Add(new ObjectAttribute { Name = "state", Title = "Состояние", Type = AttributeType.UserState });
type.Attributes.Add(new ObjectAttribute { Name = "pages", Title = "Листов", Type = AttributeType.Integer });
type.Attributes.Add(new ObjectAttribute { Name = "weight", Title = "Масса", Type = AttributeType.Double, Configuration = "Format=N1" });
// AttributeFormatParser splits this text on ';' and '='. That gives format N2 and culture en-US,
// so price ignores the ru-RU culture set above.
type.Attributes.Add(new ObjectAttribute { Name = "price", Title = "Цена", Type = AttributeType.Decimal, Configuration = "Format=N2;Culture=en-US" });
type.Attributes.Add(new ObjectAttribute { Name = "due", Title = "Срок", Type = AttributeType.DateTime });
type.Attributes.Add(new ObjectAttribute { Name = "signed", Title = "Подписан", Type = AttributeType.Boolean });
type.Attributes.Add(new ObjectAttribute { Name = "author", Title = "Автор", Type = AttributeType.OrgUnit });

var repository = new ObjectsRepository();
repository.Types.Add(type);
repository.UserStates.AddRange(new[] { draft, approved });
// Unit 3 has a person, so its title is "Иванов И.И.". Unit 7 has no person, so its title falls
// back to "Бухгалтер".
repository.Units[3] = new OrganisationUnit { Title = "Инженер" };
repository.People[3] = new Person { DisplayName = "Иванов И.И." };
repository.Units[7] = new OrganisationUnit { Title = "Бухгалтер" };
// Settings and messages stay in variables because the host writes the rules setting later and
// reads the chat at the end.
var settings = new PersonalSettings();
var messages = new MessagesRepository();

var container = new CompositionContainer(new AssemblyCatalog(typeof(AttributeHistoryBot.RulesSerializer).Assembly));
// The services are registered before the first GetExportedValue, which builds the plug-in parts
// and fills their imports from these values.
container.ComposeExportedValue<IObjectsRepository>(repository);
container.ComposeExportedValue<IPersonalSettings>(settings);
container.ComposeExportedValue<IMessageBuilder>(new MessageBuilder());
container.ComposeExportedValue<IMessagesRepository>(messages);
container.ComposeExportedValue<IAttributeFormatParser>(new AttributeFormatParser());
var processor = container.GetExportedValue<IObjectChangeProcessor>();
var feature = container.GetExportedValue<ISettingsFeature2>();

// Attrs and Actions are comma-separated lists. This rule covers all nine attributes and both
// freeze and unfreeze.
var setting = "<Rules><Rule Type=\"document\" Attrs=\"name,number,state,pages,weight,price,due,signed,author\""
    + " Actions=\"freeze,unfreeze\"/></Rules>";
// The value is checked as the settings dialog would check it; an invalid one ends the run with
// exit code 1.
if (!feature.IsValid(setting))
{
    Console.WriteLine("The setting is not valid.");
    return 1;
}

// Storing the value also pushes it to any observer of feature.Key, which is how the plug-in
// receives the rules.
settings.SetValue(feature.Key, setting);

var id = Guid.NewGuid();
// Each call builds a new object with its own Attributes dictionary, so old and new versions never
// share values.
DataObject Version(ObjectState state, params (string Name, object Value)[] attributes)
{
    var obj = new DataObject { Id = id, DisplayName = "Договор 12", Type = type };
    obj.ObjectStateInfo.State = state;
    foreach (var (name, value) in attributes)
    {
        obj.Attributes[name] = value;
    }

    return obj;
}

var before = Version(ObjectState.None, ("name", "Договор"), ("number", "Д-1"), ("state", draft.Id), ("pages", 10),
    ("weight", 1.4), ("price", 1500m), ("due", new DateTime(2026, 12, 1)), ("signed", false), ("author", new[] { 3 }));
// Edited and frozen share these values, so the second change alters only the state.
var values = new (string, object)[] { ("name", "Договор поставки"), ("number", "Д-2"), ("state", approved.Id), ("pages", 12),
    ("weight", 2.5), ("price", 1750.5m), ("due", new DateTime(2026, 12, 20)), ("signed", true), ("author", new[] { 3, 7 }) };
var edited = Version(ObjectState.None, values);
var frozen = Version(ObjectState.Frozen, values);
// The first change alters every attribute. The second goes from None to Frozen and the third from
// Frozen back to None, for the freeze and unfreeze lines.
processor.ProcessChanges(new[] { new DataObjectChange(before, edited) }, null);
processor.ProcessChanges(new[] { new DataObjectChange(edited, frozen) }, null);
processor.ProcessChanges(new[] { new DataObjectChange(frozen, Version(ObjectState.None, values)) }, null);

foreach (var message in messages.GetChat(id).Messages)
{
    // Creation messages print the chat's name and kind, relation messages print the related
    // object's id, and TrimEnd keeps a trailing line break from printing an empty line.
    var text = message.Type == MessageType.ChatCreation ? $"{message.ChatName} ({message.ChatKind})"
        : message.Type == MessageType.ChatRelation ? message.RelatedObjectId.ToString()
        : message.Text.TrimEnd();
    Console.WriteLine($"{message.Type}: {text}");
}

return 0;
