using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// A class which contains a set of PervasiveEngineSetting instances unique to the
    /// Category ID (a uint). The class is not meant to be used outside of the Sage20VC
    /// forms and in particular, has no access limiters such as internal on its constructor.
    /// <example>
    /// Main advantage it has is a method which may be used from the Sage20VC code to obtain
    /// a Generic Dictionary of Lists of these objects, where the Key is the setting category
    /// name and the objects in the list are all instances of PervasiveEngineSetting which relate
    /// to that category. This method reduces some of the effort from refactoring the details
    /// items the Sage20VC code has to display for the Pervasive settings check.
    /// </example>
    /// </summary>

    sealed class PervasiveEngineSettingCategory
    {
        private uint _id;
        private string _name;
        /// <summary>
        /// The list is created here, so Settings is never null; a category with no settings gives
        /// an empty collection.
        /// </summary>
        private List<PervasiveEngineSetting> _settings = new List<PervasiveEngineSetting>();

        public PervasiveEngineSettingCategory(uint id, string name)
        {
            _id = id;
            _name = name;
        }

        public uint ID
        {
            get
            {
                return _id;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public ReadOnlyCollection<PervasiveEngineSetting> Settings
        {
            get
            {
                // AsReadOnly wraps the list without copying it, so settings added later also show
                // in a collection returned earlier, while callers cannot add through it.
                return _settings.AsReadOnly();
            }
        }

        /// <summary>
        /// Null and repeated settings are accepted as they are, and the order of adding is kept.
        /// </summary>
        public void Add(PervasiveEngineSetting setting)
        {
            // PervasiveEngineSettings do not check the ID fed to them and instead assume
            // this constructs will be handling and taking care of all that.
            _settings.Add(setting);
        }
    }
}
