/*
 * Supplies the message and label texts used by the configuration code, each as a static property
 * that reads the matching resource from LocalizedStrings and returns a built-in English fallback
 * if that read throws. LocalizedStrings forwards every read to one ResourceManager using its
 * resource culture, so a missing or unreadable resource assembly gives the fallback text instead
 * of an exception for the caller. Most fallbacks start with "!Resource!", which marks text that
 * did not come from the resources. Many texts are composite format strings, so callers must pass
 * arguments that match their numbered placeholders.
 */
namespace Welririx.Core.ConfigurationNew
{
	using System;

	/// <summary>
	/// Holds no state of its own; every member is static, and nothing is cached here, so each call
	/// goes back to LocalizedStrings.
	/// </summary>
	class LocalizedStringWrapper
	{
		internal static string Error_CopyNotSupported
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					// ResourceManager.GetString returns null for a name it cannot find instead of
					// throwing. Only thrown failures, such as resources that cannot be located at
					// all, reach the fallback below; a missing entry comes back as null.
					return LocalizedStrings.Error_CopyNotSupported;
				}
				catch (Exception) 
				{
					return "!Resource! Element does not support copying."; 
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as the member above, and each member has its own try, so one
		/// failing resource does not affect the others.
		/// </summary>
		internal static string Error_Disposed
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_Disposed;
				}
				catch (Exception) 
				{
					return "!Resource! This element has been disposed"; 
				}
			}
		}

		internal static string Error_DuplicateAttributeName
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_DuplicateAttributeName;
				}
				catch (Exception) 
				{
					return "!Resource! Attribute name '{0}' already exists on this element."; 
				}
			}
		}

		/// <summary>
		/// Needs two format arguments: the attribute in {0} and the value that clashes with a
		/// sibling in {1}.
		/// </summary>
		internal static string Error_DuplicateLookupKey
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_DuplicateLookupKey;
				}
				catch (Exception) 
				{
					return "!Resource! A sibling node parent already has the {0} attribute set to '{1}'"; 
				}
			}
		}

		internal static string Error_ForbiddenAttributeName
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_ForbiddenAttributeName;
				}
				catch (Exception) 
				{
					return "!Resource! Attribute name '{0}' is not allowed on this element."; 
				}
			}
		}

		internal static string Error_ForbiddenTagName
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_ForbiddenTagName;
				}
				catch (Exception) 
				{
					return "!Resource! The tag name '{0}' cannot be a child of this element."; 
				}
			}
		}

		/// <summary>
		/// The parse-error texts share one layout: {0} is the element tag, {1} the attribute name
		/// and {2} its raw value. Error_InvalidEnum adds the target type in {3}, so it needs four
		/// arguments.
		/// </summary>
		internal static string Error_InvalidDateTime
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_InvalidDateTime;
				}
				catch (Exception) 
				{
					return "!Resource! Element <{0}> had attribute {1}='{2}', which is not a valid Date-Time"; 
				}
			}
		}

		internal static string Error_InvalidEnum
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_InvalidEnum;
				}
				catch (Exception) 
				{
					return "!Resource! Element <{0}> had attribute {1}='{2}', which is not a valid value for type {3}."; 
				}
			}
		}

		/// <summary>
		/// Unlike the parse errors above, this text has no element tag; {0} is the value and {1}
		/// the type, so it needs only two arguments.
		/// </summary>
		internal static string Error_InvalidValue
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_InvalidValue;
				}
				catch (Exception) 
				{
					return "!Resource! Attribute value '{0}' is not a valid value for type {1}"; 
				}
			}
		}

		internal static string Error_InvalidValueBool
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_InvalidValueBool;
				}
				catch (Exception) 
				{
					return "!Resource! Element <{0}> had attribute {1}='{2}', only 'True' or 'False' are allowed."; 
				}
			}
		}

		internal static string Error_InvalidValueChar
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_InvalidValueChar;
				}
				catch (Exception) 
				{
					return "!Resource! Element <{0}> had attribute {1}='{2}', which is not a valid character or cannot be converted to a character"; 
				}
			}
		}

		internal static string Error_InvalidValueFloat
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_InvalidValueFloat;
				}
				catch (Exception) 
				{
					return "!Resource! Element <{0}> had attribute {1}='{2}', which is not a valid number."; 
				}
			}
		}

		internal static string Error_InvalidValueInt
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_InvalidValueInt;
				}
				catch (Exception) 
				{
					return "!Resource! Element <{0}> had attribute {1}='{2}', which is not a valid integer."; 
				}
			}
		}

		internal static string Error_LeafChildren
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_LeafChildren;
				}
				catch (Exception) 
				{
					// Called as Format(text, requested tag, leaf tag), so {0} holds the requested
					// child and {1} the leaf.
					return "!Resource! Attempting to add node <{0}> to node <{1}>: This type of node may not have children."; 
				}
			}
		}

		/// <summary>
		/// ConfigContext.AssertIsProperlyLocalized fills {0} with the pretty name of the level it
		/// rejected. It does so when the context lacks the language or region that the level
		/// requires.
		/// </summary>
		internal static string Error_LocaleNotSet
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_LocaleNotSet;
				}
				catch (Exception) 
				{
					return "!Resource! The change cannot be saved at the '{0}' level, because the configuration context is not localized."; 
				}
			}
		}

		internal static string Error_NoOrdering
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_NoOrdering;
				}
				catch (Exception) 
				{
					return "!Resource! Collection does not support ordering of child elements."; 
				}
			}
		}

		internal static string Error_NotAChild
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_NotAChild;
				}
				catch (Exception) 
				{
					return "!Resource! Cannot find the node within the parent collection."; 
				}
			}
		}

		/// <summary>
		/// Has no placeholders, so it can be used as an exception message without string.Format.
		/// </summary>
		internal static string Error_NotWritable
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_NotWritable;
				}
				catch (Exception) 
				{
					return "!Resource! This configuration is not writable; Use ConfigurationSet.CreateWritableClone()"; 
				}
			}
		}

		internal static string Error_RootOrdinal
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_RootOrdinal;
				}
				catch (Exception) 
				{
					return "!Resource! Cannot get the child index of the root node."; 
				}
			}
		}

		internal static string Error_SubordinateWritableClone
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_SubordinateWritableClone;
				}
				catch (Exception) 
				{
					return "!Resource! This is already a writable configuration."; 
				}
			}
		}

		/// <summary>
		/// The PrettyText members are readable labels that describe the reach of a change, not
		/// errors, and none of them takes format arguments.
		/// </summary>
		internal static string PrettyText_Agency
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.PrettyText_Agency;
				}
				catch (Exception) 
				{
					return "!Resource! Just this site"; 
				}
			}
		}

		internal static string PrettyText_Baseline
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.PrettyText_Baseline;
				}
				catch (Exception) 
				{
					return "!Resource! Baseline conversion"; 
				}
			}
		}

		internal static string PrettyText_Development
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.PrettyText_Development;
				}
				catch (Exception) 
				{
					return "!Resource! All sites"; 
				}
			}
		}

		internal static string PrettyText_Integration
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.PrettyText_Integration;
				}
				catch (Exception) 
				{
					return "!Resource! All sites installed from this shuttle"; 
				}
			}
		}

		internal static string PrettyText_LocalizationLanguage
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.PrettyText_LocalizationLanguage;
				}
				catch (Exception) 
				{
					return "!Resource! All sites using this language"; 
				}
			}
		}

		internal static string PrettyText_LocalizationRegion
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.PrettyText_LocalizationRegion;
				}
				catch (Exception) 
				{
					return "!Resource! All sites in this region"; 
				}
			}
		}


		/// <summary>
		/// This fallback and the next one lack the "!Resource!" prefix. Their text reads the same
		/// whether or not the resource lookup worked.
		/// </summary>
		internal static string Error_OldCopyEdited
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_OldCopyEdited;
				}
				catch (Exception) 
				{
					return "The configuration was being simultaneously edited by another process."; 
				}
			}
		}

		/// <summary>
		/// Needs two arguments. The CR LF pair in the fallback puts {1} on its own line below
		/// "Error saving file: {0}".
		/// </summary>
		internal static string Error_SavingFile
		{
			get
			{
				// Reflection sucks. Be careful.

				try
				{
					return LocalizedStrings.Error_SavingFile;
				}
				catch (Exception) 
				{
					return "Error saving file: {0}\r\n{1}"; 
				}
			}
		}

	}

}
