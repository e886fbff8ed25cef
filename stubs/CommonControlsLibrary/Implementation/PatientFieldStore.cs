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

        private static readonly Dictionary<string, List<PatientField>> _settingsWithoutHost = new Dictionary<string, List<PatientField>>();

        #endregion

        #region Methods

        /// <summary>
        /// Returns copies of the saved fields of a setup; the defaults are saved first when nothing is saved yet.
        /// </summary>
        internal static List<PatientField> Load(BusinessAPI businessApi, string setup, Func<IEnumerable<PatientField>> defaults)
        {
            var sections = GetSections(businessApi);
            lock (sections)
            {
                List<PatientField> saved;
                if (!sections.TryGetValue(setup, out saved))
                {
                    saved = defaults().Select(f => f.Clone()).ToList();
                    sections[setup] = saved;
                }
                return saved.Select(f => f.Clone()).ToList();
            }
        }

        /// <summary>
        /// Saves a copy of all the fields of a setup.
        /// </summary>
        internal static void Save(BusinessAPI businessApi, string setup, IEnumerable<PatientField> fields)
        {
            var sections = GetSections(businessApi);
            lock (sections)
            {
                sections[setup] = fields.Select(f => f.Clone()).ToList();
            }
        }

        /// <summary>
        /// Saves one field of a setup, leaving the others as saved.
        /// </summary>
        internal static void Update(BusinessAPI businessApi, string setup, Func<IEnumerable<PatientField>> defaults, PatientField field)
        {
            Change(businessApi, setup, defaults, saved =>
            {
                var savedField = saved.FirstOrDefault(f => f.ID == field.ID);
                if (savedField == null)
                {
                    saved.Add(field.Clone());
                }
                else
                {
                    savedField.CopyFrom(field);
                }
            });
        }

        /// <summary>
        /// Changes the saved fields of a setup in place.
        /// </summary>
        internal static void Change(BusinessAPI businessApi, string setup, Func<IEnumerable<PatientField>> defaults, Action<List<PatientField>> change)
        {
            var sections = GetSections(businessApi);
            lock (sections)
            {
                List<PatientField> saved;
                if (!sections.TryGetValue(setup, out saved))
                {
                    saved = defaults().Select(f => f.Clone()).ToList();
                    sections[setup] = saved;
                }
                change(saved);
            }
        }

        private static Dictionary<string, List<PatientField>> GetSections(BusinessAPI businessApi)
        {
            if (businessApi == null)
            {
                return _settingsWithoutHost;
            }
            return _settings.GetValue(businessApi, api => new Dictionary<string, List<PatientField>>());
        }

        #endregion
    }
}
