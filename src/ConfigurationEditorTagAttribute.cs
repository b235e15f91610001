namespace Welririx.Core.ConfigurationNew
{
	using System;

	/// <summary>
	/// Describes a type of Configuration element <see cref="ConfigurationEditorAttributeAttribute"/>
	/// </summary>
	/// <remarks>
	/// If a display name and description are not specified then the name of the type is used.
	/// <para>Element types that should not be user editable should have very high MaximumVisibleLevel.</para>
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=false)]  
	public class ConfigurationEditorTagAttribute : System.Attribute
	{
		/// <summary>
		/// Initialize turns null strings into empty ones, so these are never null after
		/// construction.
		/// </summary>
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public ChangeLevel MaximumVisibleLevel { get; set; }

		/// <summary>
		/// Omitting the level makes an element visible up to Agency.
		/// </summary>
		public ConfigurationEditorTagAttribute() :
			this("", "", ChangeLevel.Agency)
		{
		}

		public ConfigurationEditorTagAttribute(string displayName, string description) :
			this(displayName, description, ChangeLevel.Agency)
		{
		}

		public ConfigurationEditorTagAttribute(string description) :
			this("", description, ChangeLevel.Agency)
		{
		}

		public ConfigurationEditorTagAttribute(string displayName, string description, 
			ChangeLevel maximumVisibleLevel)
		{
			Initialize(displayName, description, maximumVisibleLevel);
		}

		public ConfigurationEditorTagAttribute(string description, ChangeLevel maximumVisibleLevel)
		{
			Initialize("", description, maximumVisibleLevel);
		}

		public ConfigurationEditorTagAttribute(ChangeLevel maximumVisibleLevel)
		{
			Initialize("", "", maximumVisibleLevel);
		}

		/// <summary>
		/// Protected so that subclasses can reuse the null-to-empty defaults.
		/// </summary>
		protected void Initialize(string displayName, string description, ChangeLevel maximumVisibleLevel)
		{
			this.DisplayName = displayName ?? "";
			this.Description = description ?? "";
			this.MaximumVisibleLevel = maximumVisibleLevel;
		}
	}
}
