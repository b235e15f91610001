/*
 * xUnit tests of loading, editing, saving and layering configurations on disk, each run in its own
 * temporary base folder from ConfigTestBase. They build contexts at different change levels,
 * sometimes write a baseline log by hand, and load TestConfig through the context. They then edit
 * writable clones and check the result either as text via Dump or by reading the change-log XML.
 * Together they pin down the log commands, the clone-save-reload cycle, refusal of stale clones,
 * per-level file naming and merging, re-baselining and the refresh raised when another context
 * saves.
 */
namespace Welririx.Core.ConfigurationNew.Tests
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Welririx.Core.ConfigurationNew.Conversion;
	using Xunit;

	public class ConfigTests : ConfigTestBase
	{
		/// <summary>
		/// With no log on disk, the first load writes a Baseline log holding only the root CREATE
		/// command. Later calls with the same name return the same object.
		/// </summary>
		[Fact]
		public void GetConfig_WithoutLogs_WritesBaselineAndCachesByName()
		{
			ConfigContext context = Context();

			Config config = context.GetConfig(TestConfig.Name);

			Assert.Same(config, context.GetConfig(TestConfig.Name));
			Assert.Equal("settings", Dump(((IEditableConfig)config).RootElement));
			Assert.Contains("<CREATE nodeId=\"-1\" rootNodeId=\"0\" tagName=\"settings\" />", LogText(context, ChangeLevel.Baseline));
		}

		/// <summary>
		/// The commands apply in order. Site 2 gets a name and a value, then RMV drops the value;
		/// site 3 is added and then deleted. COPY duplicates node 1 (sites with its site) as a
		/// second sites child, and the unknown gadget tag still loads. The SET on node 99, which no
		/// ADD created, is skipped without error.
		/// </summary>
		[Fact]
		public void GetConfig_ReplaysEveryLogCommand()
		{
			ConfigContext context = Context();
			WriteBaselineLog(context,
				@"<CHANGES><CHANGE>
					<CREATE nodeId='-1' rootNodeId='0' tagName='settings' />
					<ADD nodeId='0' childNodeId='1' tagName='sites' />
					<ADD nodeId='1' childNodeId='2' tagName='site' />
					<SET nodeId='2' name='name' value='a' />
					<SET nodeId='2' name='value' value='1' />
					<RMV nodeId='2' name='value' />
					<ADD nodeId='1' childNodeId='3' tagName='site' />
					<DEL nodeId='3' />
					<COPY nodeId='0' copiedNodeId='1' copyNumber='7' />
					<ADD nodeId='0' childNodeId='8' tagName='gadget' />
					<SET nodeId='99' name='name' value='ignored' />
				</CHANGE></CHANGES>");

			IEditableElement root = Load(context).RootElement;

			Assert.Equal("settings[sites[site name=a],sites[site name=a],gadget]", Dump(root));
			// The next free id is one past the highest id used, 8 for gadget, so 9.
			Assert.Equal("9", root.GetAttributeValue(Utilities.NextNodeIdAttributeName));
			// The copied site's id comes from copyNumber and the source id: 7 * 1000000000 + 2 =
			// 7000000002.
			Assert.Equal("7000000002", root.Children.ElementAt(1).Children.Single().GetAttributeValue(Utilities.NodeIdAttributeName));
		}

		[Fact]
		public void Save_WritesOneChangeAndReloadsTheOriginal()
		{
			ConfigContext context = Context();
			// A baseline dated ahead, as on a share whose clock runs fast, keeps the merged time
			// from passing the last load; the original must reload after the save all the same.
			WriteBaselineLog(context, "<CHANGES><CHANGE><CREATE nodeId='-1' rootNodeId='0' tagName='settings' /></CHANGE></CHANGES>");
			File.SetLastWriteTimeUtc(context.CreateChangeLogFilename(TestConfig.Name, ChangeLevel.Baseline), DateTime.UtcNow.AddDays(1));
			IEditableConfig original = Load(context);
			IEditableConfig clone = original.CreateWritableClone();
			IEditableElement root = clone.RootElement;
			IEditableElement sites = root.AppendNewChild("sites");
			AddSite(sites, "a", 5);
			IEditableElement b = AddSite(sites, "b", "x");
			b.RemoveAttribute("value");
			IEditableElement steps = root.AppendNewChild("steps");
			IEditableElement first = steps.AppendNewChild("step");
			first.SetAttribute("id", "1");
			steps.AppendNewChild("step").SetAttribute("id", "2");
			// Moving the last step to index 0 puts id 2 first. CopyAndAdd then appends a copy of
			// first, still with id 1.
			steps.MoveChild(steps.Children.Last(), 0);
			steps.CopyAndAdd(first);
			IEditableElement panel = root.AppendNewChild("panel");
			// A new panel already has its default header child; the title set here is dropped with
			// the panel below.
			panel.Children.Single().SetAttribute("title", "gone");
			root.RemoveChild(panel);
			IEditableElement footer = root.AppendNewChild("panel").AppendNewChild("footer");
			footer.SetAttribute("title", "x");
			// Part restores a removed title to its tag name, so the saved footer has title=footer.
			footer.RemoveAttribute("title");
			Assert.True(clone.IsDirty);

			clone.Save("edit");

			string expected = "settings[sites[site name=a value=5,site name=b],steps[step id=2,step id=1,step id=1],panel[header,footer title=footer]]";
			Assert.False(clone.IsDirty);
			Assert.Equal(expected, Dump(clone.RootElement));
			// The original reloads after the save even though the baseline's write time lies ahead
			// of the load.
			Assert.Equal(expected, Dump(original.RootElement));
			Assert.Equal(expected, Dump(Load(Context()).RootElement));
			string log = LogText(context, ChangeLevel.Agency);
			// Only net effects are logged, all in one CHANGE. For b, the set-then-removed value
			// leaves just an RMV. The removed panel leaves no trace, and the step copy appears as
			// COPY.
			Assert.Single(Regex.Matches(log, "<CHANGE ").Cast<Match>());
			Assert.Contains("<RMV nodeId=\"" + b.GetAttributeValue("nodeId") + "\" name=\"value\" />", log);
			Assert.DoesNotContain("value=\"x\"", log);
			Assert.DoesNotContain("gone", log);
			Assert.Contains("<COPY ", log);
		}

		/// <summary>
		/// Combining rewrites the Agency log as a single change labelled "second". The previous log
		/// text is kept, unchanged, in a file whose name carries _Backup_.
		/// </summary>
		[Fact]
		public void SaveAndCombineChanges_CombinesTheOldLogAndKeepsItAsBackup()
		{
			ConfigContext context = Context();
			IEditableConfig clone = Load(context).CreateWritableClone();
			IEditableElement sites = clone.RootElement.AppendNewChild("sites");
			clone.Save("first");
			string firstLog = LogText(context, ChangeLevel.Agency);
			AddSite(sites, "a", "1");

			clone.SaveAndCombineChanges("second");

			string backup = Directory.GetFiles(context.GetPhysicalDirectoryName(TestConfig.Name), "test_Agency_en-US_changes_Backup_*.config").Single();
			Assert.Equal(firstLog, File.ReadAllText(backup));
			string log = LogText(context, ChangeLevel.Agency);
			Assert.Single(Regex.Matches(log, "<CHANGE ").Cast<Match>());
			Assert.Contains("second", log);
			Assert.DoesNotContain("first", log);
			Assert.Equal("settings[sites[site name=a value=1]]", Dump(Load(Context()).RootElement));
		}

		/// <summary>
		/// A refused edit leaves the original clean. A clone cannot be cloned again.
		/// </summary>
		[Fact]
		public void Edits_AreRefusedOnReadOnlyConfigsAndClonesOfClones()
		{
			IEditableConfig original = Load(Context());
			IEditableConfig clone = original.CreateWritableClone();

			var readOnly = Assert.Throws<InvalidOperationException>(() => original.RootElement.AppendNewChild("sites"));
			Assert.Equal("This configuration is not writable; Use ConfigurationSet.CreateWritableClone()", readOnly.Message);
			Assert.Throws<InvalidOperationException>(() => clone.CreateWritableClone());
			Assert.False(original.IsDirty);
		}

		/// <summary>
		/// Both clones come from the same load. Once the first saves, the second is older than the
		/// last save, so its save throws and only the first edit reaches the original.
		/// </summary>
		[Fact]
		public void Save_RefusesACloneOlderThanTheLastSave()
		{
			IEditableConfig original = Load(Context());
			IEditableConfig first = original.CreateWritableClone();
			IEditableConfig second = original.CreateWritableClone();
			first.RootElement.AppendNewChild("sites");
			first.Save("first");
			second.RootElement.AppendNewChild("steps");

			var stale = Assert.Throws<Exception>(() => second.Save("second"));

			Assert.Equal("The configuration was being simultaneously edited by another process.", stale.Message);
			Assert.Equal("settings[sites]", Dump(original.RootElement));
		}

		/// <summary>
		/// The default Agency level needs a full culture, and the invariant culture has none. The
		/// neutral culture fr lacks a region for LocalizationCulture, but it suffices at
		/// LocalizationLanguage.
		/// </summary>
		[Fact]
		public void Context_RefusesLevelsItsCultureCannotName()
		{
			var invariant = new ConfigContext(BaseFolder, CultureInfo.InvariantCulture, new TestInfo());
			var neutral = new ConfigContext(BaseFolder, new CultureInfo("fr"), new TestInfo(), ChangeLevel.LocalizationCulture);

			var noLanguage = Assert.Throws<InvalidOperationException>(() => invariant.GetConfig(TestConfig.Name));
			Assert.Equal("The change cannot be saved at the 'Just this site' level, because the configuration context is not localized.", noLanguage.Message);
			Assert.Throws<InvalidOperationException>(() => neutral.GetConfig(TestConfig.Name));
			var language = new ConfigContext(BaseFolder, new CultureInfo("fr"), new TestInfo(), ChangeLevel.LocalizationLanguage);
			Assert.Equal("settings", Dump(Load(language).RootElement));
		}

		/// <summary>
		/// Development log names carry no culture, LocalizationLanguage adds the language en, and
		/// Integration the full en-US. A relative or missing base folder throws
		/// DirectoryNotFoundException.
		/// </summary>
		[Fact]
		public void Context_NamesLogsPerLevelAndNeedsAnExistingAbsoluteFolder()
		{
			ConfigContext context = Context();
			string folder = Path.Combine(BaseFolder, "config", "test");

			Assert.Equal(Path.Combine(folder, "test_Development_changes.config"), context.CreateChangeLogFilename("test", ChangeLevel.Development));
			Assert.Equal(Path.Combine(folder, "test_LocalizationLanguage_en_changes.config"), context.CreateChangeLogFilename("test", ChangeLevel.LocalizationLanguage));
			Assert.Equal(Path.Combine(folder, "test_Integration_en-US_changes.config"), context.CreateChangeLogFilename("test", ChangeLevel.Integration));
			Assert.Throws<DirectoryNotFoundException>(() => new ConfigContext("relative", null, new TestInfo()));
			Assert.Throws<DirectoryNotFoundException>(() => new ConfigContext(Path.Combine(BaseFolder, "missing"), null, new TestInfo()));
		}

		/// <summary>
		/// An Agency load merges the Development layer under its own. The Agency value overrides
		/// site a's Development value, and b is added, while a Development context still sees only
		/// its own layer.
		/// </summary>
		[Fact]
		public void Layers_MergeInLevelOrderWithQualifiedIds()
		{
			IEditableConfig development = Load(Context(ChangeLevel.Development)).CreateWritableClone();
			AddSite(development.RootElement.AppendNewChild("sites"), "a", "dev");
			development.Save("development");
			IEditableConfig agency = Load(Context()).CreateWritableClone();
			IEditableElement sites = agency.RootElement.Children.Single();
			sites.Children.Single().SetAttribute("value", "agency");
			AddSite(sites, "b", "agency");
			agency.Save("agency");

			IEditableElement merged = Load(Context()).RootElement.Children.Single();

			Assert.Equal("sites[site name=a value=agency,site name=b value=agency]", Dump(merged));
			// Each id is qualified by the level that created it, as the differing leading digits
			// show: site a comes from Development and site b from Agency.
			Assert.Equal(new[] { "20000002", "50000003" }, merged.Children.Select(s => s.GetAttributeValue("nodeId")));
			Assert.Equal("settings[sites[site name=a value=dev]]", Dump(Load(Context(ChangeLevel.Development)).RootElement));
		}

		/// <summary>
		/// Re-baselining folds the Development and Agency layers into a new baseline holding the
		/// same tree and leaves every log above Baseline without any CHANGE.
		/// </summary>
		[Fact]
		public void CreateNewBaselineConfig_KeepsTheContentAndResetsEveryJuniorLog()
		{
			IEditableConfig development = Load(Context(ChangeLevel.Development)).CreateWritableClone();
			development.RootElement.AppendNewChild("sites");
			development.Save("development");
			ConfigContext context = Context();
			Config config = context.GetConfig(TestConfig.Name);
			IEditableConfig agency = ((IEditableConfig)config).CreateWritableClone();
			agency.RootElement.RemoveChild(agency.RootElement.Children.Single());
			AddSite(agency.RootElement.AppendNewChild("sites"), "a", "1");
			agency.Save("agency");
			string before = Dump(((IEditableConfig)config).RootElement);

			((IBaselineConfig)config).CreateNewBaselineConfig();

			Assert.Equal("settings[sites[site name=a value=1]]", before);
			Assert.Equal(before, Dump(Load(Context()).RootElement));
			// Skip(1) leaves out Baseline, the first level.
			foreach (ChangeLevel level in ChangeLevelUtilities.GetChangeLevels().Skip(1))
			{
				Assert.DoesNotContain("<CHANGE", LogText(context, level));
			}

			// A merged document converted as it is, with the comment the merge puts in it.
			BaselineChangeCreator.ConvertTotalMergeToBaselineChange(((IOriginalConfig)Load(Context())).Document, context, TestConfig.Name);
			// Converting a merged document that still holds the merge's comment gives the same
			// tree again.
			Assert.Equal(before, Dump(Load(Context()).RootElement));
		}

		/// <summary>
		/// Another context's save makes this loaded config raise FileRefresh and reload. The event
		/// may arrive on another thread, so the wait is capped at 30 seconds.
		/// </summary>
		[Fact]
		public void FileRefresh_IsRaisedWhenAnotherContextSaves()
		{
			IEditableConfig watching = Load(Context());
			var refreshed = new ManualResetEvent(false);
			((Config)watching).FileRefresh += (sender, e) => refreshed.Set();
			IEditableConfig clone = Load(Context()).CreateWritableClone();
			clone.RootElement.AppendNewChild("sites");

			clone.Save("elsewhere");

			Assert.True(refreshed.WaitOne(TimeSpan.FromSeconds(30)));
			Assert.Equal("settings[sites]", Dump(watching.RootElement));
		}
	}
}
