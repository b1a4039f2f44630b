// Stand-in for the host SDK: only the types and members that the plug-in uses.
using System;
using System.Collections.Generic;

namespace Ascon.Pilot.SDK
{
    public interface IObjectChangeProcessor
    {
        bool ProcessChanges(IEnumerable<DataObjectChange> changes, IObjectModifier modifier);
    }

    public interface IObjectModifier
    {
    }

    public class DataObjectChange
    {
        public DataObjectChange(IDataObject old, IDataObject @new)
        {
            Old = old;
            New = @new;
        }

        public IDataObject Old { get; }

        public IDataObject New { get; }
    }

    public interface ISettingsFeature2
    {
        string Key { get; }

        string Title { get; }

        bool IsValid(string settingsItemValue);

        void SetValueProvider(ISettingValueProvider settingValueProvider);
    }

    public interface ISettingValueProvider
    {
    }

    public interface IDataObject
    {
        Guid Id { get; }

        string DisplayName { get; }

        IType Type { get; }

        IDictionary<string, object> Attributes { get; }

        ObjectStateInfo ObjectStateInfo { get; }
    }

    public class ObjectStateInfo
    {
        public ObjectState State { get; set; }
    }

    public enum ObjectState
    {
        None,
        Frozen
    }

    public interface IType
    {
        int Id { get; }

        string Name { get; }

        IEnumerable<IAttribute> Attributes { get; }
    }

    public interface IAttribute
    {
        string Name { get; }

        string Title { get; }

        AttributeType Type { get; }

        string Configuration { get; }
    }

    public enum AttributeType
    {
        String,
        Numerator,
        UserState,
        Integer,
        Double,
        DateTime,
        Decimal,
        Boolean,
        OrgUnit
    }

    public interface IUserState
    {
        Guid Id { get; }

        string Title { get; }
    }

    public interface IOrganisationUnit
    {
        string Title { get; }
    }

    public interface IPerson
    {
        string DisplayName { get; }
    }

    public interface IObjectsRepository
    {
        IType GetType(string name);

        IEnumerable<IUserState> GetUserStates();

        IOrganisationUnit GetOrganisationUnit(int id);

        IPerson GetPersonOnOrganizationUnit(int id);
    }

    public interface IAttributeFormatParser
    {
        string GetAttributeFormat(string configuration);

        string GetAttributeFormatCulture(string configuration);
    }

    public interface IPersonalSettings
    {
        IObservable<KeyValuePair<string, string>> SubscribeSetting(string key);

        string GetPersonalSettingValue(string key);
    }
}
