/*
 * Lists every value of the ChangeLevel enum in ascending numeric order, builds that list once and
 * caches it as a read-only list. The earliest and latest levels are read from the two ends of that
 * list. Display names come from localized strings. The localization checks compare a level against
 * fixed members, so they depend on the numeric order of the enum.
 */
using System;
using System.Collections.Generic;

using Welririx.Core.ConfigurationNew;


namespace Welririx.Core.ConfigurationNew
{
    public static class ChangeLevelUtilities
    {
        /// <summary>
        /// Stays null until the first call to GetChangeLevels fills it.
        /// </summary>
        static private IList<ChangeLevel> _ConfigLevelsSorted = null;

        public static IList<ChangeLevel> GetChangeLevels()
        {
            // Double-checked locking: the unlocked test skips the lock once the list exists, and
            // the second test inside the lock stops two threads from both building it.
            if (_ConfigLevelsSorted == null)
            {
                lock (typeof (Utilities))
                {
                    if (_ConfigLevelsSorted == null)
                    {
                        List<ChangeLevel> list = new List<ChangeLevel>();
                        foreach (ChangeLevel level in Enum.GetValues(typeof (ChangeLevel)))
                            list.Add(level);
                        // Enum values sort by their underlying numeric value, not by the order of
                        // their names.
                        list.Sort();
                        // The field is set only after the list is complete, so another thread
                        // never sees a half-filled list.
                        _ConfigLevelsSorted = list.AsReadOnly();
                    }
                }
            }

            return _ConfigLevelsSorted;
        }

        public static string GetPrettyName(ChangeLevel level)
        {
            switch (level)
            {
                case ChangeLevel.Development:
                    return LocalizedStringWrapper.PrettyText_Development;
                case ChangeLevel.Agency:
                    return LocalizedStringWrapper.PrettyText_Agency;
                case ChangeLevel.Baseline:
                    return LocalizedStringWrapper.PrettyText_Baseline;
                case ChangeLevel.Integration:
                    return LocalizedStringWrapper.PrettyText_Integration;
                case ChangeLevel.LocalizationLanguage:
                    return LocalizedStringWrapper.PrettyText_LocalizationLanguage;
                case ChangeLevel.LocalizationCulture:
                    return LocalizedStringWrapper.PrettyText_LocalizationRegion;
                default:
                    // Any level not handled above falls back to its enum name, or to its number if
                    // the value is undefined.
                    return level.ToString();
            }
        }

        internal static ChangeLevel GetEarliest()
        {
            return GetChangeLevels()[0];
        }

        public static ChangeLevel GetLatest()
        {
            IList<ChangeLevel> levels = GetChangeLevels();
            return levels[levels.Count - 1];
        }

        public static bool IsLocalizedForLanguage(ChangeLevel level)
        {
            // Holds for LocalizationLanguage and every level with a higher numeric value.
            return (level >= ChangeLevel.LocalizationLanguage);
        }

        public static bool IsLocalizedForCulture(ChangeLevel level)
        {
            return (level >= ChangeLevel.LocalizationCulture);
        }
    }
}
