#region Using directives
using System;
using System.Collections.Generic;
using System.Globalization;
#endregion

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// A setting of a Pervasive PSQL engine, as loaded by <see cref="PervasiveEngine.LoadSettings"/>.
    /// Each kind of setting (<see cref="PervasiveEngine.PVSETTINGENUM"/>) has its own class, whose
    /// Value is written back with <see cref="PervasiveEngine.UpdateSettingValue"/>.
    /// </summary>
    internal abstract class PervasiveEngineSetting
    {
        #region Private fields

        private uint _id;
        private string _name;
        private PervasiveEngine.PVSETTINGENUM _settingKind;
        private string _settingKindAsEndUserString;

        #endregion

        #region Constructors

        /// <summary>
        /// The arguments are stored as given, with no check for null or range.
        /// </summary>
        protected PervasiveEngineSetting(uint id, string name, PervasiveEngine.PVSETTINGENUM settingKind,
            string settingKindAsEndUserString)
        {
            _id = id;
            _name = name;
            _settingKind = settingKind;
            _settingKindAsEndUserString = settingKindAsEndUserString;
        }

        #endregion

        #region Public members

        public uint ID
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public PervasiveEngine.PVSETTINGENUM SettingKind
        {
            get { return _settingKind; }
        }

        public string SettingKindAsEndUserString
        {
            get { return _settingKindAsEndUserString; }
        }

        /// <summary>
        /// Gets the setting's value as it is shown to the user.
        /// </summary>
        public abstract string ValueAsEndUserString();

        #endregion
    }

    /// <summary>
    /// A Pervasive PSQL engine setting whose value is of type <typeparamref name="T"/>.
    /// </summary>
    internal abstract class PervasiveEngineSetting<T> : PervasiveEngineSetting
    {
        private T _value;

        protected PervasiveEngineSetting(uint id, string name, PervasiveEngine.PVSETTINGENUM settingKind,
            string settingKindAsEndUserString, T value)
            : base(id, name, settingKind, settingKindAsEndUserString)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            // The setter is public so that a changed value can be held here before it is written
            // back to the engine.
            set { _value = value; }
        }
    }

    /// <summary>
    /// A Pervasive PSQL engine setting that is on or off.
    /// </summary>
    internal sealed class PervasiveEngineBooleanSetting : PervasiveEngineSetting<bool>
    {
        public PervasiveEngineBooleanSetting(uint id, string name, bool value)
            : base(id, name, PervasiveEngine.PVSETTINGENUM.PVSETTING_BOOLEAN, "Boolean", value)
        {
        }

        public override string ValueAsEndUserString()
        {
            // A true value shows as "On" and a false one as "Off".
            return Value ? "On" : "Off";
        }
    }

    /// <summary>
    /// A Pervasive PSQL engine setting that holds a number.
    /// </summary>
    internal sealed class PervasiveEngineInt32Setting : PervasiveEngineSetting<int>
    {
        public PervasiveEngineInt32Setting(uint id, string name, int value)
            : base(id, name, PervasiveEngine.PVSETTINGENUM.PVSETTING_LONG, "Long", value)
        {
        }

        public override string ValueAsEndUserString()
        {
            // Formatted with the current culture, so the text is for display only and should not
            // be parsed back as an invariant number.
            return Value.ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// A Pervasive PSQL engine setting that holds a text.
    /// </summary>
    internal sealed class PervasiveEngineStringSetting : PervasiveEngineSetting<string>
    {
        public PervasiveEngineStringSetting(uint id, string name, string value)
            : base(id, name, PervasiveEngine.PVSETTINGENUM.PVSETTING_STRING, "String", value)
        {
        }

        public override string ValueAsEndUserString()
        {
            // A null value gives null here, not an empty string.
            return Value;
        }
    }

    /// <summary>
    /// A Pervasive PSQL engine setting whose value is one of its items; Value is the
    /// selected item's index.
    /// </summary>
    internal sealed class PervasiveEngineSingleSelectionSetting : PervasiveEngineSetting<uint>
    {
        /// <summary>
        /// Keys are item indices and values are the item texts; Value must be one of these keys.
        /// </summary>
        private Dictionary<uint, string> _allItems;

        public PervasiveEngineSingleSelectionSetting(uint id, string name, uint value, Dictionary<uint, string> allItems)
            : base(id, name, PervasiveEngine.PVSETTINGENUM.PVSETTING_SINGLE_SEL, "Single Selection", value)
        {
            // The caller's dictionary is kept by reference, so later changes to it show in this
            // setting.
            _allItems = allItems;
        }

        /// <summary>
        /// Gets the index of the item whose text is <paramref name="value"/>.
        /// </summary>
        /// <exception cref="ArgumentException">No item has that text.</exception>
        public uint GetSelectionIndexForStringValue(string value)
        {
            // The comparison is ordinal and case-sensitive. If two items share a text, which index
            // is returned depends on the dictionary's enumeration order.
            foreach (KeyValuePair<uint, string> item in _allItems)
            {
                if (item.Value == value)
                {
                    return item.Key;
                }
            }

            // Reached both when the items are empty and when no text matches.
            throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                "The setting '{0}' has no item '{1}'.", Name, value), "value");
        }

        public override string ValueAsEndUserString()
        {
            // A Value that is not a key of the items throws KeyNotFoundException.
            return _allItems[Value];
        }
    }

    /// <summary>
    /// A Pervasive PSQL engine setting whose value is any number of its items; Value holds
    /// the selected items' indices.
    /// </summary>
    internal sealed class PervasiveEngineMultiSelectionSetting : PervasiveEngineSetting<List<uint>>
    {
        private Dictionary<uint, string> _allItems;

        public PervasiveEngineMultiSelectionSetting(uint id, string name, List<uint> value, Dictionary<uint, string> allItems)
            : base(id, name, PervasiveEngine.PVSETTINGENUM.PVSETTING_MULTI_SEL, "Multiple Selection", value)
        {
            _allItems = allItems;
        }

        public override string ValueAsEndUserString()
        {
            // Texts are joined in the order of Value, and duplicate indices repeat their text. An
            // empty list gives an empty string, and an index missing from the items throws
            // KeyNotFoundException.
            return String.Join(", ", Value.ConvertAll<string>(delegate(uint index) { return _allItems[index]; }).ToArray());
        }
    }
}
