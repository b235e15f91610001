namespace Welririx.Core.ConfigurationNew
{
	using System;
	using System.IO;
	using System.Globalization;
	using System.Collections.Concurrent;
	using System.Collections.Generic;

	#region Interface

	/// <summary>
	/// Describes the locale information about a single site.
	/// </summary>
	public class ConfigContext
	{
		// tag key => Config
		private IDictionary<string, Config> _Configurations = null;
		/// <summary>
		/// Per-name lock objects, so loading one configuration does not block callers loading a
		/// different one; both dictionaries are created together under _DictionaryLock, and are
		/// concurrent ones, since they are read and written under different locks.
		/// </summary>
		private IDictionary<string, object> _ConfigurationLocks = null;
		
		private readonly IConfigurationInfo _ConfigInfo = null;
		private readonly ChangeLevel _ChangeLevel;
		private readonly string _BaseConfigPath = null;
		private readonly CultureInfo _Culture = null;
		private readonly string _RegionString = null;
		private readonly string _LanguageString = null;
		private static readonly string _ConfigDirectoryName = "config";

		/// <summary>
		/// Without an explicit level the context may operate up to the latest change level.
		/// </summary>
		public ConfigContext(string baseConfigPath, CultureInfo culture, IConfigurationInfo configInfo) : this(baseConfigPath, culture, configInfo, ChangeLevelUtilities.GetLatest()) { }
		private object _DictionaryLock = new object();

		/// <summary>
		/// Basic constructor. Takes parameters to specify culture settings and how to convert configuration ID's into XML filenames.
		/// </summary>
		/// <param name="baseConfigPath">The path to the directory holding all other config information.</param>
		/// <param name="culture">Determines the target culture for this site.</param>
		/// <param name="configInfo">Determines how to convert a configuration key into a configuration XML filename.</param>
		/// <param name="changeLevel">The ChangeLevel used to control access to settings in this Config</param>
		public ConfigContext(string baseConfigPath, CultureInfo culture, IConfigurationInfo configInfo, ChangeLevel changeLevel)
		{
			_ConfigInfo = configInfo;

			// A null culture is treated as invariant, which leaves both language and region unset.
			if (culture == null)
			{
				culture = CultureInfo.InvariantCulture;
			}
			_Culture = culture;

			if (culture.Equals(CultureInfo.InvariantCulture))
			{
				_RegionString = null;
				_LanguageString = null;
			}
			else
			{
				// Note: CultureInfo.TwoLetterISOLanguageName = "2-letter code defined in ISO 639-1"
				// e.g. "en"
				_LanguageString = culture.TwoLetterISOLanguageName;

				// A neutral culture such as "fr" has a language but no region, so only
				// language-level change logs can be named for it.
				if (culture.IsNeutralCulture)
				{
					_RegionString = null;
				}
				else
				{
					// For "en-US" the region becomes "US"; with no hyphen, IndexOf returns -1 and
					// the whole name is kept.
					string name = culture.Name; // name = "<language>-<region>"
					_RegionString = name.Substring(name.IndexOf("-") + 1);
				}
			}

			// Relative paths are rejected outright rather than resolved against the current
			// directory.
			if (!Path.IsPathRooted(baseConfigPath))
			{
				throw new DirectoryNotFoundException(string.Format("Path not found: {0}", baseConfigPath));
			}
			DirectoryInfo dirInfo = new DirectoryInfo(Path.GetFullPath(baseConfigPath));
			if (!dirInfo.Exists)
			{
				throw new DirectoryNotFoundException(string.Format("Directory not found: {0}", baseConfigPath));
			}

			// The caller's string is stored, not the full path checked above, so later combined
			// paths keep the original form.
			_BaseConfigPath = baseConfigPath;

			// Can be used to specify the maximum change level this session is allowed to operate at.
			_ChangeLevel = changeLevel;
		}

		/// <summary>
		/// Ensures that we are in a context that is appropriately localized to modify configuration data at the specified level.
		/// </summary>
		/// <param name="level">The level we are attempting to modify configuration at.</param>
		/// <exception cref="InvalidOperationException">Thrown if the context we are in is not appropriately localized to allow configuration data to be modified at the specified level.</exception>
		internal void AssertIsProperlyLocalized(ChangeLevel level)
		{
			// Language-level work needs a language and region-level work needs a region; levels
			// below LocalizationLanguage need neither.
			bool properlyLocalized = (level < ChangeLevel.LocalizationLanguage || this.LanguageString != null) && 
				(level < ChangeLevel.LocalizationCulture || this.RegionString != null);

			if (!properlyLocalized)
			{
				throw new InvalidOperationException(
					string.Format(LocalizedStringWrapper.Error_LocaleNotSet, ChangeLevelUtilities.GetPrettyName(level)));
			}
		}

		/// <summary>
		/// Builds the full path base/config/configName/file for a level's change log; the first two
		/// format slots are unused placeholders.
		/// </summary>
		public string CreateChangeLogFilename(string configName, 
			ChangeLevel level)
		{
			// Each change log file will have a name of the following forms:
			//  X_<level>_changes.config
			//  X_<level>_<language>_changes.config
			//  X_<level>_<language>-<region>_changes.config
			// where X is the identifier of the configuration this change log applies to.
			//
			// Each of these files will be parsed in the following order when a configuration is loaded:
			//  (1) Files without language information
			//  (2) Files with language specified
			//  (3) Files with language and region specified

			string changeLogFormat;
			// Localized levels take their language and region from this context, so an invariant
			// context yields empty segments here.
			if (ChangeLevelUtilities.IsLocalizedForCulture(level))
			{
				changeLogFormat = "{2}_{3}_{4}-{5}_changes.config";
			}
			else if (ChangeLevelUtilities.IsLocalizedForLanguage(level))
			{
				changeLogFormat = "{2}_{3}_{4}_changes.config";
			}
			else
			{
				changeLogFormat = "{2}_{3}_changes.config";
			}

			string filename = string.Format(
				changeLogFormat,
				null,
				null,
				configName,
				level.ToString(),
				_LanguageString,
				_RegionString);

			// Shares its directory with GetPhysicalDirectoryName, which VerifyDirectory creates
			// before merging.
			return Path.Combine(Path.Combine(Path.Combine(_BaseConfigPath, _ConfigDirectoryName), configName), filename);
		}

		public string GetPhysicalDirectoryName(string configName)
		{
			return Path.Combine(Path.Combine(_BaseConfigPath, _ConfigDirectoryName), configName);
		}

		/// <returns>True if the directory had to be created.</returns>
		public bool VerifyDirectory(string configName)
		{
			string directoryPath = GetPhysicalDirectoryName(configName);
			if (Directory.Exists(directoryPath))
			{
				return false;
			}
			else
			{
				Directory.CreateDirectory(directoryPath);
				return true;
			}
		}

		/// <summary>
		/// Gets the specified configuration. The configuration will be created if it did not already exist.
		/// </summary>
		/// <returns>Specified configuration.</returns>
		/// <remarks>Maintains a dictionary in this ConfigContext of all configurations that have been accessed.</remarks>
		public Config GetConfig(string configName)
		{
			// This method is rife with locking needed for synchronization.

			if (_Configurations == null)
			{
				// Double-checked creation: the second null test stops two threads that both saw
				// null from replacing each other's dictionaries.
				lock (_DictionaryLock)
				{
					if (_Configurations == null)
					{
						_ConfigurationLocks = new ConcurrentDictionary<string, object>();
						_Configurations = new ConcurrentDictionary<string, Config>();
					}
				}
			}
			// These unlocked reads may run while other threads write under a different lock
			// object, which the concurrent dictionaries allow.
			if (!_Configurations.ContainsKey(configName))
			{
				if (!_ConfigurationLocks.ContainsKey(configName))
				{
					lock (_DictionaryLock)
					{
						// Rechecked under the lock so that only one lock object per name is ever
						// published.
						if (!_ConfigurationLocks.ContainsKey(configName))
						{
							_ConfigurationLocks[configName] = new object();
						}
					}
				}
				// Locking per name means a configuration is built at most once, while other names
				// load in parallel.
				lock (_ConfigurationLocks[configName])
				{
					if (!_Configurations.ContainsKey(configName))
					{
						// Determine which class to create in response to the configName and additional specifiers.
						Type configurationClass = _ConfigInfo.GetConfigurationClass(configName);

						// Pull up any information how this configuration should be specialized in responce to the incoming configName.
						string[] additionalSpecifiers = _ConfigInfo.GetAdditionalSpecifiers(configName);

						// Built at this context's change level, not at any level chosen by the
						// caller.
						Config config = Config.CreateFromPhysical(this, configurationClass, _ChangeLevel, additionalSpecifiers);

						_Configurations[configName] = config;
					}
				}
			}

			return _Configurations[configName];
		}

		public string LanguageString
		{
			get { return _LanguageString; }
		}

		public string RegionString
		{
			get { return _RegionString; }
		}

		/// <summary>
		/// Names the file into which the merged document is dumped after loading.
		/// </summary>
		internal string CreateDebugMergeFileName(string configName)
		{
			string debugFileFormat = "{2}_debug.config";

			string filename = string.Format(
				debugFileFormat,
				null,
				null,
				configName);

			return Path.Combine(Path.Combine(Path.Combine(_BaseConfigPath, _ConfigDirectoryName), configName), filename);
		}
	}
	#endregion
}
