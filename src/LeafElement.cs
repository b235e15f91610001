namespace Welririx.Core.ConfigurationNew
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// An empty Element that indicates that no further descent through the configuration hierarchy is permitted.
	/// </summary>
	/// <remarks>
	/// Sometimes an <see cref="Element"/> will want to provide arbitrary data within itself and not worry about
	/// <see cref="ConfigurationEditorTagAttribute"/>. This tag will be the <see cref="Element.TagName"/> for that
	/// arbitrary data.
	/// </remarks>
	public class LeafElement : Element
	{
		/// <summary>Throws an exception</summary>
		sealed override protected Element CreateChildElement(string tagName)
		{
			// Every attempt to add a child fails, reporting the tag that was requested and the
			// leaf's tag name.
			throw new Exception(string.Format(LocalizedStringWrapper.Error_LeafChildren, tagName, this.TagName));
		}

		/// <summary>
		/// An empty list, so editors offer no child tags to add.
		/// </summary>
		sealed override protected IList<string> GetPossibleNewChildTagNames()
		{
			return new string[0];
		}
	}
}
