namespace Welririx.Core.ConfigurationNew
{
	using System;

	/// <summary>
	/// Specifies an attribute that should be visible on a <see cref="Config"/> <see cref="Element"/>
	/// </summary>
	/// <remarks>
	/// If a PrettyName is not specified, then it defaults to the AttributeName. 
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true, Inherited=true)]  
	public class ConfigurationEditorAttributeAttribute : System.Attribute
	{
		/// <summary>
		/// The only required value; every other setting has a default or falls back to this name.
		/// </summary>
		private readonly string _AttributeName;
		private string _PrettyName;
		private Type _Type;
		private Object _InitialValue;
		private bool _AddAutomatically;
		private string _Description;
		private Object _MinValid;
		private Object _MaxValid;
		private bool _Encrypt;
		private string _NonPCICompliant;
		/// <summary>
		/// Both levels default to Agency, so with no settings the attribute is visible and editable
		/// up to Agency.
		/// </summary>
		private ChangeLevel _MaximumEditableLevel = ChangeLevel.Agency;
		private ChangeLevel _MaximumVisibleLevel = ChangeLevel.Agency;
		/// <summary>
		/// On by default; it has to be cleared explicitly to keep values that fall outside the
		/// range.
		/// </summary>
		private bool _AutoCorrectOutOfRange = true;

		public ConfigurationEditorAttributeAttribute(string attributeName)
		{
			_AttributeName = attributeName;
		}

		public ConfigurationEditorAttributeAttribute(string attributeName, Type type)
		{
			_AttributeName = attributeName;
			_Type = type;
		}

		public ConfigurationEditorAttributeAttribute(string attributeName, string prettyName, Type type) : this(attributeName, type)
		{
			_PrettyName = prettyName;
		}

		public ConfigurationEditorAttributeAttribute(string attributeName, string prettyName, Type type, string description) : this(attributeName, prettyName, type)
		{
			_Description = description;
		}

		#region service methods and calculated fields

		public string AttributeName
		{
			get
			{
				return _AttributeName;
			}
		}

		public bool IsIdentifier { get; set; }
		
		public string PrettyName
		{
			get
			{
				// When no pretty name is set, the raw attribute name is shown.
				return _PrettyName ?? _AttributeName;
			}
			set
			{
				_PrettyName = value;
			}
		}

		public string Description
		{
			get
			{
				// Falls back through pretty name to attribute name, so it is never null while the
				// attribute name is set.
				return _Description ?? _PrettyName ?? _AttributeName;
			}
			set
			{
				_Description = value;
			}
		}
		
		public Type Type
		{
			get
			{
				// When no type is given, the value is treated as a string.
				return _Type ?? typeof(string);
			}
			set
			{
				_Type = value;
			}
		}

		public Object InitialValue
		{
			get
			{
				return _InitialValue;
			}
			set
			{
				_InitialValue = value;
			}
		}

		/// <summary>
		/// ChangeLevel of the highest config "file" that direct code changes should alter.
		/// </summary>
		public ChangeLevel MaximumEditableLevel
		{
			// An editable level above the visible level is capped, since a value cannot be edited
			// where it cannot be seen.
			get
			{
				// MaximumEditableLevel should never limit more than MaximumVisibleLevel
				if (_MaximumEditableLevel >= _MaximumVisibleLevel)
				{
					return _MaximumVisibleLevel;
				}
				return _MaximumEditableLevel;
			}
			set
			{
				_MaximumEditableLevel = value;
			}
		}

		public ChangeLevel MaximumVisibleLevel
		{
			get
			{
				return _MaximumVisibleLevel;
			}
			set
			{
				_MaximumVisibleLevel = value;
			}
		}
		
		/// <summary>
		/// Should the value be encrypted when sent to the client?
		/// </summary>
		public bool Encrypt
		{
			get
			{
				return _Encrypt;
			}
			set
			{
				_Encrypt = value;
			}
		}

		public object MinValid
		{
			get
			{
				return _MinValid;
			}
			set
			{
				_MinValid = value;
			}
		}

		public object MaxValid
		{
			get
			{
				return _MaxValid;
			}
			set
			{
				_MaxValid = value;
			}
		}
		
		public bool AutoCorrectOutOfRange
		{
			get
			{
				return _AutoCorrectOutOfRange;
			}
			set
			{
				_AutoCorrectOutOfRange = value;
			}
		}
		
		/// <summary>
		/// Should this value be added by default in the first config file?
		/// </summary>
		public bool AddAutomatically
		{
			get
			{
				return _AddAutomatically;
			}
			set
			{
				_AddAutomatically = value;
			}
		}
		
		public string NonPCICompliant
		{
			get
			{
				return _NonPCICompliant;
			}
			set
			{
				_NonPCICompliant = value;
			}
		}
		
		#endregion
	}
}
