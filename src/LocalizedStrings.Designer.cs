namespace Welririx.Core.ConfigurationNew {
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class LocalizedStrings {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal LocalizedStrings() {
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Welririx.Core.ConfigurationNew.LocalizedStrings", typeof(LocalizedStrings).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
		
		internal static string Error_CopyNotSupported {
			get {
				return ResourceManager.GetString("Error_CopyNotSupported", resourceCulture);
			}
		}
		
		internal static string Error_Disposed {
			get {
				return ResourceManager.GetString("Error_Disposed", resourceCulture);
			}
		}
		
		internal static string Error_DuplicateAttributeName {
			get {
				return ResourceManager.GetString("Error_DuplicateAttributeName", resourceCulture);
			}
		}
		
		internal static string Error_DuplicateLookupKey {
			get {
				return ResourceManager.GetString("Error_DuplicateLookupKey", resourceCulture);
			}
		}
		
		internal static string Error_ForbiddenAttributeName {
			get {
				return ResourceManager.GetString("Error_ForbiddenAttributeName", resourceCulture);
			}
		}
		
		internal static string Error_ForbiddenTagName {
			get {
				return ResourceManager.GetString("Error_ForbiddenTagName", resourceCulture);
			}
		}
		
		internal static string Error_InvalidDateTime {
			get {
				return ResourceManager.GetString("Error_InvalidDateTime", resourceCulture);
			}
		}
		
		internal static string Error_InvalidEnum {
			get {
				return ResourceManager.GetString("Error_InvalidEnum", resourceCulture);
			}
		}
		
		internal static string Error_InvalidValue {
			get {
				return ResourceManager.GetString("Error_InvalidValue", resourceCulture);
			}
		}
		
		internal static string Error_InvalidValueBool {
			get {
				return ResourceManager.GetString("Error_InvalidValueBool", resourceCulture);
			}
		}
		
		internal static string Error_InvalidValueChar {
			get {
				return ResourceManager.GetString("Error_InvalidValueChar", resourceCulture);
			}
		}
		
		internal static string Error_InvalidValueFloat {
			get {
				return ResourceManager.GetString("Error_InvalidValueFloat", resourceCulture);
			}
		}
		
		internal static string Error_InvalidValueInt {
			get {
				return ResourceManager.GetString("Error_InvalidValueInt", resourceCulture);
			}
		}
		
		internal static string Error_LeafChildren {
			get {
				return ResourceManager.GetString("Error_LeafChildren", resourceCulture);
			}
		}
		
		internal static string Error_LocaleNotSet {
			get {
				return ResourceManager.GetString("Error_LocaleNotSet", resourceCulture);
			}
		}
		
		internal static string Error_NoOrdering {
			get {
				return ResourceManager.GetString("Error_NoOrdering", resourceCulture);
			}
		}
		
		internal static string Error_NotAChild {
			get {
				return ResourceManager.GetString("Error_NotAChild", resourceCulture);
			}
		}
		
		internal static string Error_NotWritable {
			get {
				return ResourceManager.GetString("Error_NotWritable", resourceCulture);
			}
		}
		
		internal static string Error_OldCopyEdited {
			get {
				return ResourceManager.GetString("Error_OldCopyEdited", resourceCulture);
			}
		}
		
		internal static string Error_RootOrdinal {
			get {
				return ResourceManager.GetString("Error_RootOrdinal", resourceCulture);
			}
		}
		
		internal static string Error_SavingFile {
			get {
				return ResourceManager.GetString("Error_SavingFile", resourceCulture);
			}
		}
		
		internal static string Error_SubordinateWritableClone {
			get {
				return ResourceManager.GetString("Error_SubordinateWritableClone", resourceCulture);
			}
		}
		
		internal static string PrettyText_Agency {
			get {
				return ResourceManager.GetString("PrettyText_Agency", resourceCulture);
			}
		}
		
		internal static string PrettyText_Baseline {
			get {
				return ResourceManager.GetString("PrettyText_Baseline", resourceCulture);
			}
		}
		
		internal static string PrettyText_Development {
			get {
				return ResourceManager.GetString("PrettyText_Development", resourceCulture);
			}
		}
		
		internal static string PrettyText_Integration {
			get {
				return ResourceManager.GetString("PrettyText_Integration", resourceCulture);
			}
		}
		
		internal static string PrettyText_LocalizationLanguage {
			get {
				return ResourceManager.GetString("PrettyText_LocalizationLanguage", resourceCulture);
			}
		}
		
		internal static string PrettyText_LocalizationRegion {
			get {
				return ResourceManager.GetString("PrettyText_LocalizationRegion", resourceCulture);
			}
		}
	}
}
