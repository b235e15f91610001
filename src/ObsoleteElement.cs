namespace Welririx.Core.ConfigurationNew
{
	/// <summary>
	/// Represents an <see cref="Element"/> that has been deprecated.
	/// </summary>
	public class ObsoleteElement : Element
	{
		private string _Name;
		
		public ObsoleteElement(string name)
		{
			_Name = name;
		}

		/// <summary>
		/// The stored tag name is shown with a suffix so users can spot deprecated data.
		/// </summary>
		override protected string GetPrettyName()
		{
			return string.Format("{0} (obsolete)", _Name);
		}
		
		/// <summary>
		/// Every descendant of an obsolete element is also treated as obsolete, so no typed child
		/// classes get created.
		/// </summary>
		override protected Element CreateChildElement(string tagName)
		{
			return new ObsoleteElement(tagName);
		}
	}
}
