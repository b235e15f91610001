/*
 * Tests of the TypeScript definition generator and of the ChangeLevel utilities. The nested Box
 * and Node types give the generator fields, properties, arrays, generic lists, a nullable, an enum
 * and a self-reference to convert.
 */
namespace Welririx.Core.ConfigurationNew.Tests
{
	using System.Collections.Generic;
	using System.Linq;
	using Xunit;

	public class UtilityTests
	{
		public class Box<T>
		{
			public T Value;
		}

		public class Node
		{
			public string Name;
			public string[] Tags;
			public List<Box<int>> Sizes;
			public List<Box<string>> Labels;
			public int? Count { get; set; }
			public Shade Shade { get; set; }
			public List<Node> Children { get; set; }
		}

		/// <summary>
		/// Every member becomes optional, and arrays and lists map to Array&lt;T&gt;. Closed
		/// generic types get names like Box_Int32, and nullables map to number. Referenced types
		/// follow the root interface and enums come last, each written once, even though Node
		/// refers to itself.
		/// </summary>
		[Fact]
		public void TypescriptDefinitionGenerator_WritesInterfacesThenEnums()
		{
			var generator = new TypescriptDefinitionGenerator();

			generator.Convert(typeof(Node));

			Assert.Equal("interface Node {\n\tName?: string;\n\tTags?: Array<string>;\n\tSizes?: Array<Box_Int32>;\n\tLabels?: Array<Box_String>;\n"
				+ "\tCount?: number;\n\tShade?: Shade;\n\tChildren?: Array<Node>;\n}\n\n"
				+ "interface Box_Int32 {\n\tValue?: number;\n}\n\ninterface Box_String {\n\tValue?: string;\n}\n\n"
				+ "enum Shade {\n\tRed = 0,\n\tGreen = 1,\n}\n\n", generator.ToString());
		}

		/// <summary>
		/// The levels run from Baseline to Agency, and their pretty names come from a resource.
		/// Development is not language-localized, while LocalizationLanguage is language-localized
		/// but not culture-localized.
		/// </summary>
		[Fact]
		public void ChangeLevels_AreOrderedAndNamedFromTheResource()
		{
			Assert.Equal(new[] { ChangeLevel.Baseline, ChangeLevel.Development, ChangeLevel.LocalizationLanguage, ChangeLevel.LocalizationCulture, ChangeLevel.Integration, ChangeLevel.Agency },
				ChangeLevelUtilities.GetChangeLevels());
			Assert.Equal(ChangeLevel.Agency, ChangeLevelUtilities.GetLatest());
			Assert.Equal(new[] { "Baseline conversion", "All sites", "All sites using this language", "All sites in this region", "All sites installed from this shuttle", "Just this site" },
				ChangeLevelUtilities.GetChangeLevels().Select(ChangeLevelUtilities.GetPrettyName));
			Assert.False(ChangeLevelUtilities.IsLocalizedForLanguage(ChangeLevel.Development));
			Assert.True(ChangeLevelUtilities.IsLocalizedForLanguage(ChangeLevel.LocalizationLanguage));
			Assert.False(ChangeLevelUtilities.IsLocalizedForCulture(ChangeLevel.LocalizationLanguage));
			Assert.True(ChangeLevelUtilities.IsLocalizedForCulture(ChangeLevel.LocalizationCulture));
		}
	}
}
