// Stand-in for the host's CommonControlsLibrary: PatientFieldStore keeps the saved field setups (patient list columns,
// add/edit form fields) with the host, one set per BusinessAPI instance, so that a new configuration sees what was saved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CommonControlsLibrary.Model;
using Himsa.Noah.BusinessAPI;

namespace CommonControlsLibrary.Implementation
{
    internal static class PatientFieldStore
    {
        #region Fields

        private static readonly ConditionalWeakTable<BusinessAPI, Dictionary<string, List<PatientField>>> _settings =
            new ConditionalWeakTable<BusinessAPI, Dictionary<string, List<PatientField>>>();

        #endregion

        #region Methods

        /// <summary>
        /// Returns copies of the saved fields of a setup; the defaults are saved first when nothing is saved yet.
        /// </summary>
        internal static List<PatientField> Load(BusinessAPI businessApi, string setup, Func<IEnumerable<PatientField>> defaults)
        {
            return Saved(businessApi, setup, defaults).Select(f => f.Clone()).ToList();
        }

        /// <summary>
        /// Saves a copy of all the fields of a setup.
        /// </summary>
        internal static void Save(BusinessAPI businessApi, string setup, IEnumerable<PatientField> fields)
        {
            _settings.GetOrCreateValue(businessApi)[setup] = fields.Select(f => f.Clone()).ToList();
        }

        /// <summary>
        /// Saves one field of a setup, leaving the others as saved.
        /// </summary>
        internal static void Update(BusinessAPI businessApi, string setup, Func<IEnumerable<PatientField>> defaults, PatientField field)
        {
            Saved(businessApi, setup, defaults).First(f => f.ID == field.ID).CopyFrom(field);
        }

        /// <summary>
        /// The saved fields of a setup themselves; the defaults are saved first when nothing is saved yet.
        /// </summary>
        internal static List<PatientField> Saved(BusinessAPI businessApi, string setup, Func<IEnumerable<PatientField>> defaults)
        {
            var sections = _settings.GetOrCreateValue(businessApi);
            List<PatientField> saved;
            if (!sections.TryGetValue(setup, out saved))
            {
                saved = defaults().ToList();
                sections[setup] = saved;
            }
            return saved;
        }

        #endregion
    }
}
