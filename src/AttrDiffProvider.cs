using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Controls3.Tools;
using System;
using System.Globalization;
using System.Linq;

namespace AttributeHistoryBot
{
    /// <summary>
    /// Calculates a textual before/after diff for an attribute value.
    /// </summary>
    internal class AttrDiffProvider
    {
        /// <summary>
        /// Returns the diff for the attribute value change, or null if values are equal.
        /// </summary>
        public static AttrDiff CalcDiff(object oldValue, object newValue, IAttribute attribute,
            IAttributeFormatParser parser, IObjectsRepository repository)
        {
            // Object.Equals also covers boxed values and two nulls, and org unit arrays are compared
            // by their ids, so an unchanged attribute produces no diff and no chat line.
            if (Equals(oldValue, newValue)
                || oldValue is int[] oldArray && newValue is int[] newArray && oldArray.SequenceEqual(newArray))
            {
                return null;
            }

            switch (attribute.Type)
            {
                case AttributeType.String:
                    return new AttrDiff((string)oldValue, (string)newValue);

                // The old numerator value is never reported, so the message shows only the new
                // value.
                case AttributeType.Numerator:
                    return new AttrDiff(null, (string)newValue);

                case AttributeType.UserState:
                    return new AttrDiff(GetStateTitle(oldValue, repository), GetStateTitle(newValue, repository));

                case AttributeType.Integer:
                case AttributeType.Double:
                case AttributeType.DateTime:
                case AttributeType.Decimal:
                    var formatter = new Formatter(attribute, parser);
                    return new AttrDiff(formatter.Format(oldValue), formatter.Format(newValue));

                case AttributeType.Boolean:
                    // A missing or non-boolean value counts as false, so going between null and
                    // false is no change.
                    bool oldBool = (oldValue as bool?).GetValueOrDefault();
                    bool newBool = (newValue as bool?).GetValueOrDefault();
                    return oldBool == newBool ? null : new AttrDiff(FormatBool(oldBool), FormatBool(newBool));

                case AttributeType.OrgUnit:
                    // A non-array value becomes null here and is shown as no value.
                    int[] oldIds = oldValue as int[];
                    int[] newIds = newValue as int[];
                    return new AttrDiff(FormatOrgUnits(oldIds, repository), FormatOrgUnits(newIds, repository));

                default:
                    // Returning null for other types makes the caller skip them silently.
                    return null; // other types aren't supported
            }
        }

        private static string GetStateTitle(object value, IObjectsRepository repository)
        {
            Guid stateId;
            // Any non-Guid value, including null, has no state title.
            if (value is Guid)
            {
                stateId = (Guid)value;
            }
            else
            {
                return null;
            }

            // An id with no matching user state also gives null.
            return repository.GetUserStates().FirstOrDefault(x => x.Id == stateId)?.Title;
        }

        private static string FormatOrgUnits(int[] ids, IObjectsRepository repository)
        {
            // Null and empty lists both give null, so clearing an org unit shows no value.
            if (ids == null || ids.Length == 0)
            {
                return null;
            }

            // Titles keep the order of the ids and are joined without spaces, e.g. ids {3,7} give
            // "title3,title7".
            return string.Join(",", ids.Select(id => GetPersonOnOrgUnitTitle(id, repository)));
        }

        private static string GetPersonOnOrgUnitTitle(int id, IObjectsRepository repository)
        {
            IOrganisationUnit ou = repository.GetOrganisationUnit(id);
            IPerson person = repository.GetPersonOnOrganizationUnit(id);
            return OrganizationUtils.GetTitle(ou, person);
        }

        private static string FormatBool(bool b) => b ? "[v]" : "[ ]";

        /// <summary>
        /// Formats integers, dates and numbers using the format configured on the attribute.
        /// </summary>
        private class Formatter
        {
            private readonly CultureInfo _culture;
            private readonly string _format;

            public Formatter(IAttribute attribute, IAttributeFormatParser parser)
            {
                _format = parser.GetAttributeFormat(attribute.Configuration2());
                // Dates without a configured format fall back to the current short date pattern,
                // so they print without the time part.
                if (string.IsNullOrEmpty(_format) && attribute.Type == AttributeType.DateTime)
                {
                    _format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                }

                var cultureStr = parser.GetAttributeFormatCulture(attribute.Configuration2());
                // The attribute's culture wins; otherwise the UI culture is used.
                _culture = !string.IsNullOrEmpty(cultureStr) ? new CultureInfo(cultureStr) : CultureInfo.CurrentUICulture;
            }

            public string Format(object value)
            {
                // Values that are not IFormattable, or have no format, use plain ToString; null
                // stays null.
                if (!string.IsNullOrEmpty(_format) && value is IFormattable formattable)
                {
                    return formattable.ToString(_format, _culture);
                }

                return value?.ToString();
            }
        }
    }
}
