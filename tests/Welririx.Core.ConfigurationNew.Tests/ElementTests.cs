/*
 * xUnit tests of the element API on writable clones. They cover copy and paste through XML, the
 * child rules of each element kind, obsolete elements, editor metadata, typed attribute getters
 * and setters, encrypted attributes and the ordinal helper. Most tests start from NewRoot, build a
 * small tree from the TestModel types, and check it with Dump or direct assertions. Expected texts
 * such as nodeId 50000001 follow from the default Agency context of ConfigTestBase.
 */
namespace Welririx.Core.ConfigurationNew.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Threading;
	using System.Xml;
	using Infor.Security.Cryptography;
	using Infor.Security.Cryptography.EncryptionAlgorithms;
	using Xunit;

	public class ElementTests : ConfigTestBase
	{
		/// <summary>
		/// Each call loads and clones afresh, so every root returned is independent and editable.
		/// </summary>
		private IEditableElement NewRoot()
		{
			return Load(Context()).CreateWritableClone().RootElement;
		}

		/// <summary>
		/// The parsed element is what CopyFromXml pastes; malformed text throws XmlException.
		/// </summary>
		private static XmlElement Xml(string text)
		{
			var document = new XmlDocument();
			document.LoadXml(text);
			return document.DocumentElement;
		}

		[Fact]
		public void CopyToXml_PastesBackWithFreshIdentifiers()
		{
			IEditableElement sites = NewRoot().AppendNewChild("sites");
			IEditableElement a = AddSite(sites, "a", "1");
			IEditableElement steps = sites.Parent.AppendNewChild("steps");
			steps.AppendNewChild("step").SetAttribute("id", "3");
			steps.AppendNewChild("step").SetAttribute("id", "7");

			// CopyToXml leaves out bookkeeping such as nodeId, so the copy shows only name and
			// value.
			string copied = a.CopyToXml();
			sites.CopyFromXml(Xml(copied), CopyFromXmlOptions.None);
			steps.CopyFromXml(Xml("<step id='3' />"), CopyFromXmlOptions.None);

			Assert.Equal("<site name=\"a\" value=\"1\" />", copied);
			// Pasting into sites renames the copy "Copy Of a", since a name already used by a
			// sibling is refused.
			Assert.Equal("sites[site name=a value=1,site name=Copy Of a value=1]", Dump(sites));
			// The pasted step's identifier is renumbered one past the highest existing id: 7 + 1 =
			// 8.
			Assert.Equal("steps[step id=3,step id=7,step id=8]", Dump(steps));
			// FindChildElement returns the existing instance when every given attribute matches,
			// and null when none does.
			Assert.Same(a, sites.FindChildElement("site", new Dictionary<string, string> { { "name", "a" } }));
			Assert.Null(sites.FindChildElement("site", new Dictionary<string, string> { { "name", "z" } }));
		}

		[Fact]
		public void CopyFromXml_MergesDeepCopiesIntoMatchingElements()
		{
			IEditableElement root = NewRoot();
			AddSite(root.AppendNewChild("sites"), "a", "1");

			// With DeepCopy and AllowMerge, the pasted sites merges into the existing one: site a
			// takes value 2, site b is added, and the XML comment is skipped.
			root.CopyFromXml(Xml("<sites><!-- pasted --><site name='a' value='2' /><site name='b' value='3' /></sites>"),
				CopyFromXmlOptions.DeepCopy | CopyFromXmlOptions.AllowMerge);
			Assert.Equal("settings[sites[site name=a value=2,site name=b value=3]]", Dump(root));

			// Without options the paste appends a new, empty sites section; its site child is not
			// copied.
			root.CopyFromXml(Xml("<sites><site name='c' /></sites>"), CopyFromXmlOptions.None);
			Assert.Equal("settings[sites[site name=a value=2,site name=b value=3],sites]", Dump(root));
		}

		[Fact]
		public void ElementKinds_EnforceTheirChildRules()
		{
			IEditableElement root = NewRoot();
			IEditableElement sites = root.AppendNewChild("sites");
			IEditableElement a = AddSite(sites, "a", "1");
			IEditableElement b = AddSite(sites, "b", "2");

			// Sites accepts only site children. A duplicate name is refused even when it differs
			// only in case, and the old value is kept.
			var forbidden = Assert.Throws<Exception>(() => sites.AppendNewChild("step"));
			Assert.Equal("The tag name 'step' cannot be a child of this element.", forbidden.Message);
			var duplicate = Assert.Throws<Exception>(() => b.SetAttribute("name", "A"));
			Assert.Equal("A sibling node parent already has the name attribute set to 'A'", duplicate.Message);
			Assert.Equal("b", b.GetAttributeValue("name"));
			var leaf = Assert.Throws<Exception>(() => a.AppendNewChild("x"));
			Assert.Equal("Attempting to add node <x> to node <site>: This type of node may not have children.", leaf.Message);
			// sites is no longer offered because one is already present.
			Assert.Equal(new[] { "steps", "panel" }, root.GetPossibleNewChildTagNames());

			// The panel is created with its default header, which cannot be removed alone.
			// Removing the panel disposes the header, and calls on it then throw.
			IEditableElement panel = root.AppendNewChild("panel");
			IEditableElement header = panel.Children.Single();
			Assert.Equal("header", header.TagName);
			Assert.Throws<Exception>(() => panel.RemoveChild(header));
			root.RemoveChild(panel);
			Assert.Equal("This element has been disposed", Assert.Throws<InvalidOperationException>(() => header.CopyToXml()).Message);
		}

		[Fact]
		public void ObsoleteElements_KeepTheirNameAndChildren()
		{
			// Unknown tags load as obsolete elements, and so do their children; each is marked
			// "(obsolete)" in its display name.
			ConfigContext context = Context();
			WriteBaselineLog(context,
				"<CHANGES><CHANGE><CREATE nodeId='-1' rootNodeId='0' tagName='settings' /><ADD nodeId='0' childNodeId='1' tagName='gadget' />"
				+ "<ADD nodeId='1' childNodeId='2' tagName='part' /></CHANGE></CHANGES>");

			IEditableElement gadget = Load(context).RootElement.Children.Single();

			Assert.Equal("gadget (obsolete)", gadget.DisplayName);
			Assert.Equal("part (obsolete)", gadget.Children.Single().DisplayName);
		}

		[Fact]
		public void EditorMetadata_DescribesElements()
		{
			IEditableElement root = NewRoot();
			IEditableElement sites = root.AppendNewChild("sites");
			IEditableElement site = AddSite(sites, "a", "1");
			IEditableElement steps = root.AppendNewChild("steps");
			steps.AppendNewChild("step");
			IEditableElement second = steps.AppendNewChild("step");

			// Editable attributes follow the ConfigurationEditorAttribute list in order, with
			// shade typed as Shade. Only name is an identifier, and the display name shows it.
			Assert.Equal(new[] { "name", "value", "shade" }, site.GetEditableAttributes().Keys);
			Assert.Equal(typeof(Shade), site.GetEditableAttributes()["shade"].Type);
			Assert.Equal(new[] { "name" }, site.GetIdentifiers());
			Assert.Equal("site (name=a)", site.DisplayName);
			Assert.Equal("sites", sites.DisplayName);
			// Bookkeeping attributes such as nodeId and ordinal are not listed, so a new step
			// shows none even though it has an ordinal.
			Assert.Equal(new[] { "name", "value" }, site.GetCurrentAttributeNames());
			Assert.Empty(second.GetCurrentAttributeNames());
			Assert.True(second.HasAttribute("ordinal"));
			Assert.StartsWith("<sites nodeId=\"50000001\">\n  <site ", sites.OuterXml.Replace("\r\n", "\n"));
			Assert.Equal(new[] { "site" }, sites.GetPossibleNewChildTagNames());
			Assert.Empty(site.GetPossibleNewChildTagNames());
			Assert.Equal(typeof(Site), sites.GetChildElementType("site"));
			Assert.Equal(typeof(Panel), root.GetChildElementType("panel"));
			// Steps keeps order, so the second step is at index 1. The root has no parent, and
			// sites neither reports nor changes child order.
			Assert.Equal(1, second.GetChildIndex());
			Assert.Equal("Cannot get the child index of the root node.", Assert.Throws<InvalidOperationException>(() => root.GetChildIndex()).Message);
			Assert.Equal("Collection does not support ordering of child elements.", Assert.Throws<InvalidOperationException>(() => site.GetChildIndex()).Message);
			Assert.Throws<InvalidOperationException>(() => sites.MoveChild(site, 0));
		}

		[Fact]
		public void TypedGetters_ReadWhatSetAttributeWrote()
		{
			// SetAttribute formats with the invariant culture and returns the stored text, here
			// "Green" for the enum. It throws ArgumentException for a type it cannot format.
			IEditableElement element = AddSite(NewRoot().AppendNewChild("sites"), "a", 42);
			var site = (Site)element;
			element.SetAttribute("d", 1.5);
			element.SetAttribute("m", 2.25m);
			element.SetAttribute("b", true);
			element.SetAttribute("c", 'x');
			Assert.Equal("Green", element.SetAttribute("shade", Shade.Green));
			element.SetAttribute("empty", "");

			Assert.Equal(42, site.ReadInt("value"));
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// Written with the invariant culture, read back the same under a comma-decimal one.
				Assert.Equal(1.5, site.ReadDouble("d"));
				Assert.Equal(2.25m, site.ReadDecimal("m"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.True(site.ReadBool("b"));
			Assert.Equal('x', site.ReadChar("c"));
			Assert.Equal(Shade.Green, site.ReadShade("shade"));
			// Both an empty value and a missing attribute read as null.
			Assert.Null(site.ReadInt("empty"));
			Assert.Null(site.ReadInt("missing"));
			Assert.Throws<ArgumentException>(() => element.SetAttribute("x", new object()));

			element.RemoveAttribute("shade");
			Assert.Null(site.ReadShade("shade"));
		}

		/// <summary>
		/// Each failed parse throws FormatException naming the tag, the attribute and its value.
		/// </summary>
		[Fact]
		public void TypedGetters_ReportInvalidValuesWithLocalizedMessages()
		{
			IEditableElement element = AddSite(NewRoot().AppendNewChild("sites"), "a", "abc");
			var site = (Site)element;
			element.SetAttribute("shade", "Blue");

			Assert.Equal("Element <site> had attribute value='abc', which is not a valid integer.", Assert.Throws<FormatException>(() => site.ReadInt("value")).Message);
			Assert.Equal("Element <site> had attribute value='abc', which is not a valid number.", Assert.Throws<FormatException>(() => site.ReadDouble("value")).Message);
			Assert.Equal("Element <site> had attribute value='abc', which is not a valid number.", Assert.Throws<FormatException>(() => site.ReadDecimal("value")).Message);
			Assert.Equal("Element <site> had attribute value='abc', only 'True' or 'False' are allowed.", Assert.Throws<FormatException>(() => site.ReadBool("value")).Message);
			Assert.Equal("Element <site> had attribute shade='Blue', which is not a valid value for type Shade.", Assert.Throws<FormatException>(() => site.ReadShade("shade")).Message);
		}

		/// <summary>
		/// SetSecret stores the encryption prefix plus ciphertext, so the plain secret never
		/// reaches the log, and reading after a reload decrypts it. SetAttribute returns
		/// already-prefixed text unchanged, and plain text too.
		/// </summary>
		[Fact]
		public void EncryptedAttributes_AreStoredEncryptedAndReadPlain()
		{
			string prefix = new EncryptionManager<RSAEncryption>().Algorithm.EncryptedPrefix;
			ConfigContext context = Context();
			IEditableConfig clone = Load(context).CreateWritableClone();
			var site = (Site)AddSite(clone.RootElement.AppendNewChild("sites"), "a", "1");
			site.SetSecret("password", "hunter2");
			string stored = ((IEditableElement)site).GetAttributeValue("password");

			clone.Save("secret");

			Assert.StartsWith(prefix, stored);
			Assert.DoesNotContain("hunter2", LogText(context, ChangeLevel.Agency));
			IEditableElement reloaded = Load(Context()).CreateWritableClone().RootElement.Children.Single().Children.Single();
			Assert.Equal("hunter2", ((Site)reloaded).ReadString("password"));
			Assert.Equal(stored, reloaded.SetAttribute("copy", stored));
			Assert.Equal("1", reloaded.SetAttribute("value", "1"));
		}

		/// <summary>
		/// With no bounds the result is "m". Between "a" and "b" it is "an", which sorts after "a"
		/// and before "b". The loop's checks treat a null lower bound as "" and a null upper bound
		/// as "z".
		/// </summary>
		[Fact]
		public void CreateOrdinalBetween_SortsBetweenItsBounds()
		{
			Assert.Equal("m", Element.CreateOrdinalBetween(null, null));
			Assert.Equal("an", Element.CreateOrdinalBetween("a", "b"));
			foreach (var bounds in new[] { new[] { "m", null }, new[] { null, "m" }, new[] { "ab", "b" }, new[] { "mz", "n" } })
			{
				string between = Element.CreateOrdinalBetween(bounds[0], bounds[1]);
				Assert.True(string.CompareOrdinal(bounds[0] ?? "", between) < 0, between);
				Assert.True(string.CompareOrdinal(between, bounds[1] ?? "z") < 0, between);
			}
		}
	}
}
