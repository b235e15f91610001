/*
 * Model that the tests load. TestInfo maps every config name to TestConfig, whose root Settings
 * holds sites, steps and panel children, and unknown tags load as obsolete. Site exposes its base
 * class's protected typed getters and encrypted setter so tests can call them. ConfigTestBase
 * gives each instance a fresh temporary base folder, plus helpers to build contexts, write and
 * read change logs, and render trees as text.
 */
namespace Welririx.Core.ConfigurationNew.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// The caller's part: a Config subclass, its element tree and an IConfigurationInfo.
	/// </summary>
	public class TestInfo : IConfigurationInfo
	{
		public string[] GetAdditionalSpecifiers(string configName)
		{
			return new string[0];
		}

		public IEnumerable<string> GetAllConfigNames()
		{
			return new[] { TestConfig.Name };
		}

		public Type GetConfigurationClass(string configName)
		{
			return typeof(TestConfig);
		}

		public IList<string> GetMenuPath(string configName)
		{
			return new List<string>();
		}
	}

	public class TestConfig : Config
	{
		public const string Name = "test";

		public TestConfig(ConfigContext context) : base(context)
		{
		}

		protected override Element CreateRootElement(string tagName)
		{
			return new Settings();
		}

		protected override string GetRootElementTagName()
		{
			return "settings";
		}

		protected override string GetConfigName()
		{
			return Name;
		}

		protected override Config CreateNewInstance(ConfigContext context)
		{
			return new TestConfig(context);
		}
	}

	/// <summary>
	/// The root; an unknown tag loads as an obsolete element.
	/// </summary>
	public class Settings : StaticCollectionElement
	{
		protected override IEnumerable<string> GetAllAcceptableChildTagNames()
		{
			return new[] { "sites", "steps", "panel" };
		}

		protected override Element CreateChildElement(string tagName)
		{
			// Any tag outside the listed three becomes an ObsoleteElement keeping that tag, so
			// logs naming a tag like gadget still load.
			switch (tagName)
			{
				case "sites":
					return new Sites();
				case "steps":
					return new Steps();
				case "panel":
					return new Panel();
				default:
					return new ObsoleteElement(tagName);
			}
		}
	}

	public class Sites : CollectionLookupElement<Site>
	{
		protected override string ChildTagName
		{
			get { return "site"; }
		}

		protected override string LookupKeyAttributeName
		{
			get { return "name"; }
		}
	}

	/// <summary>
	/// The TypeScript generator test expects Red = 0 and Green = 1.
	/// </summary>
	public enum Shade
	{
		Red,
		Green,
	}

	[ConfigurationEditorAttribute("name", IsIdentifier = true)]
	[ConfigurationEditorAttribute("value")]
	[ConfigurationEditorAttribute("shade", typeof(Shade))]
	public class Site : LeafElement
	{
		public string ReadString(string name)
		{
			return GetStringAttribute(name);
		}

		public int? ReadInt(string name)
		{
			return GetIntAttribute(name);
		}

		public double? ReadDouble(string name)
		{
			return GetDoubleAttribute(name);
		}

		public decimal? ReadDecimal(string name)
		{
			return GetDecimalAttribute(name);
		}

		public bool? ReadBool(string name)
		{
			return GetBoolAttribute(name);
		}

		public char? ReadChar(string name)
		{
			return GetCharAttribute(name);
		}

		public Shade? ReadShade(string name)
		{
			return GetEnumAttribute<Shade>(name);
		}

		public void SetSecret(string name, string value)
		{
			SetStringAttributeEncrypted(name, value);
		}
	}

	/// <summary>
	/// An ordered collection whose numeric identifier is renumbered on paste.
	/// </summary>
	public class Steps : CollectionElement<Step>
	{
		protected override string ChildTagName
		{
			get { return "step"; }
		}
	}

	/// <summary>
	/// On paste the id is renumbered past the highest existing one.
	/// </summary>
	[ConfigurationEditorAttribute("id", IsIdentifier = true)]
	public class Step : LeafElement
	{
	}

	/// <summary>
	/// Gets a "header" child by default, which may not be removed.
	/// </summary>
	public class Panel : StaticCollectionElement
	{
		protected override IEnumerable<string> GetAllAcceptableChildTagNames()
		{
			return new[] { "header", "footer" };
		}

		protected override Element CreateChildElement(string tagName)
		{
			return new Part();
		}

		protected override IList<string> GetDefaultChildTags()
		{
			return new[] { "header" };
		}

		/// <summary>
		/// True keeps the default header from being removed on its own; it goes only with its
		/// panel.
		/// </summary>
		protected override bool IsNoRemovalForDefaultChildren
		{
			get { return true; }
		}
	}

	/// <summary>
	/// A part whose title is removed takes its tag name as its title.
	/// </summary>
	public class Part : LeafElement
	{
		protected override void OnAfterRemoveAttribute(string attributeName)
		{
			// A removed title comes back as the tag name, so a footer's removed title becomes
			// "footer".
			if (attributeName == "title")
			{
				SetStringAttribute("title", ((IEditableElement)this).TagName);
			}
		}
	}

	/// <summary>
	/// Gives each test its own base folder.
	/// </summary>
	public abstract class ConfigTestBase : IDisposable
	{
		/// <summary>
		/// A new GUID per instance keeps folders apart, as xUnit creates one instance per test.
		/// </summary>
		protected readonly string BaseFolder = Path.Combine(Path.GetTempPath(), "welririx-tests", Guid.NewGuid().ToString("N"));

		protected ConfigTestBase()
		{
			Directory.CreateDirectory(BaseFolder);
		}

		protected ConfigContext Context(ChangeLevel level = ChangeLevel.Agency)
		{
			// Levels from LocalizationLanguage up get en-US, because contexts at those levels
			// refuse the invariant culture.
			CultureInfo culture = level >= ChangeLevel.LocalizationLanguage ? new CultureInfo("en-US") : CultureInfo.InvariantCulture;
			return new ConfigContext(BaseFolder, culture, new TestInfo(), level);
		}

		protected static IEditableConfig Load(ConfigContext context)
		{
			return context.GetConfig(TestConfig.Name);
		}

		protected static void WriteBaselineLog(ConfigContext context, string changes)
		{
			// A fresh base folder has no config folder yet, and File.WriteAllText needs one.
			Directory.CreateDirectory(context.GetPhysicalDirectoryName(TestConfig.Name));
			File.WriteAllText(context.CreateChangeLogFilename(TestConfig.Name, ChangeLevel.Baseline), changes);
		}

		protected string LogText(ConfigContext context, ChangeLevel level)
		{
			// File.ReadAllText throws if that level's log has not been written.
			return File.ReadAllText(context.CreateChangeLogFilename(TestConfig.Name, level));
		}

		/// <summary>
		/// Tags and attributes (sorted, bookkeeping left out) of a tree in child order.
		/// </summary>
		protected static string Dump(IEditableElement element)
		{
			// Attribute names are sorted so the text is stable. A sites with one site renders as
			// "sites[site name=a value=1]", and a childless element as just its tag and
			// attributes.
			string text = element.TagName + string.Concat(element.GetCurrentAttributeNames().OrderBy(n => n)
				.Select(n => string.Format(" {0}={1}", n, element.GetAttributeValue(n))));
			return element.Children.Any() ? text + "[" + string.Join(",", element.Children.Select(Dump)) + "]" : text;
		}

		protected static IEditableElement AddSite(IEditableElement sites, string name, object value)
		{
			IEditableElement site = sites.AppendNewChild("site");
			site.SetAttribute("name", name);
			// The object overload lets callers pass ints, strings or other values that
			// SetAttribute can format.
			site.SetAttribute("value", value);
			return site;
		}

		public void Dispose()
		{
			try
			{
				// Failures such as files still held open are ignored, so cleanup never fails a
				// run.
				Directory.Delete(BaseFolder, true);
			}
			catch (Exception)
			{
			}
		}
	}
}
