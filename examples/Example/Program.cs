/*
 * Command-line example that opens the "example" configuration under a base folder and culture,
 * edits a writable clone and saves it as one change. Main builds a ConfigContext from the
 * arguments and an ExampleInfo, which maps every config name to ExampleConfig. That config's root
 * is a Settings element whose only allowed child is a Sites collection of Site leaves keyed by
 * their name attribute. Edits go to the clone, since the loaded original refuses them. After the
 * save, the original's XML is printed, followed by the path of the Agency-level change log.
 */
namespace Welririx.Core.ConfigurationNew.Example
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	/// <summary>
	/// Loads the "example" configuration, sets one site per name=value argument and saves.
	/// Usage: Example.exe BASE-FOLDER CULTURE name=value...
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Without both a base folder and a culture nothing can be loaded, so the program exits
			// with code 2.
			if (args.Length < 2)
			{
				Console.Error.WriteLine("Usage: Example.exe BASE-FOLDER CULTURE name=value...");
				return 2;
			}

			var context = new ConfigContext(args[0], new CultureInfo(args[1]), new ExampleInfo());
			IEditableConfig original = context.GetConfig(ExampleConfig.Name);
			// The loaded original is read-only, so every edit goes to a writable clone.
			IEditableConfig clone = original.CreateWritableClone();

			IEditableElement sites = clone.RootElement.Children.FirstOrDefault(c => c.TagName == "sites")
				?? clone.RootElement.AppendNewChild("sites");
			foreach (string pair in args.Skip(2))
			{
				// The string is split at the first '=' only, so "a=b=c" gives name "a" and value
				// "b=c". An argument without '=' gives one part, and its value becomes empty.
				string[] parts = pair.Split(new[] { '=' }, 2);
				// A site is matched by exact name, so repeating a name updates that site's value
				// instead of appending another site.
				IEditableElement site = sites.Children.FirstOrDefault(c => c.GetAttributeValue("name") == parts[0]);
				if (site == null)
				{
					site = sites.AppendNewChild("site");
					site.SetAttribute("name", parts[0]);
				}
				site.SetAttribute("value", parts.Length > 1 ? parts[1] : "");
			}
			// Save writes the clone's edits as one change labelled "Example run", and the original
			// then reloads, so the print below shows the saved tree.
			clone.Save("Example run");

			Console.WriteLine(original.RootElement.OuterXml);
			// This is the path under BASE-FOLDER/config/example whose file name carries the level
			// Agency and the culture.
			Console.WriteLine(context.CreateChangeLogFilename(ExampleConfig.Name, ChangeLevel.Agency));
			return 0;
		}
	}

	public class ExampleInfo : IConfigurationInfo
	{
		public string[] GetAdditionalSpecifiers(string configName)
		{
			return new string[0];
		}

		public IEnumerable<string> GetAllConfigNames()
		{
			return new[] { ExampleConfig.Name };
		}

		public Type GetConfigurationClass(string configName)
		{
			return typeof(ExampleConfig);
		}

		public IList<string> GetMenuPath(string configName)
		{
			return new List<string>();
		}
	}

	public class ExampleConfig : Config
	{
		public const string Name = "example";

		public ExampleConfig(ConfigContext context) : base(context)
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
			return new ExampleConfig(context);
		}
	}

	/// <summary>
	/// The root: at most one "sites" section.
	/// </summary>
	public class Settings : StaticCollectionElement
	{
		protected override IEnumerable<string> GetAllAcceptableChildTagNames()
		{
			return new[] { "sites" };
		}

		protected override Element CreateChildElement(string tagName)
		{
			return new Sites();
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
	/// The name attribute is a site's identifier, and value is a plain editable attribute.
	/// </summary>
	[ConfigurationEditorAttribute("name", IsIdentifier = true)]
	[ConfigurationEditorAttribute("value")]
	public class Site : LeafElement
	{
	}
}
