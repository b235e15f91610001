/*
 * Wraps one XmlElement of a configuration document as a node in a tree of Element objects. Child
 * Elements are built from the XML through the subclass factory CreateChildElement, and the child
 * list, parent link and XML are kept in step when children are added, copied or removed. Typed
 * attribute reads parse the stored text. Typed writes format with the invariant culture and pass
 * through SetStringAttribute or RemoveAttribute, which run veto and notification hooks on the
 * element, its parent and the owning Config in a fixed order. Ordered parents keep a hidden
 * ordinal attribute of base-26 letter strings, so a child can be placed between two others without
 * renumbering the rest. Identifier attributes declared through
 * ConfigurationEditorAttributeAttribute keep siblings unique and drive duplicate lookup and
 * renaming when XML is copied in.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Infor.Security.Cryptography;
using Infor.Security.Cryptography.EncryptionAlgorithms;

#endregion

namespace Welririx.Core.ConfigurationNew
{
    /// <summary>
    ///     This class represents one element in the configuration.
    /// </summary>
    public abstract class Element : IEditableElement, IChildElementTypeInfo
    {
        /// <summary>
        /// Lock object for the double-checked creation of _EditableAttributes in
        /// GetEditableAttributes, so concurrent first calls reflect over the type's attributes only
        /// once per instance.
        /// </summary>
        private object _AttributeCacheMonitor = new object();
        /// <summary>
        /// Set by CopyFromXml for the duration of a copy; while true, CheckDefaultChildren adds no
        /// default children, because the copy supplies its own. The flag lives on the parent that
        /// appends, not on the new child.
        /// </summary>
        private bool _isCopyingNodes;
        //The NodeId of the element. This is a unique identifier
        private long _NodeId;

        //The Parent Element;
        private Element _Parent;
        /// <summary>
        /// Owning configuration; it hands out node ids and new XML elements, decides writability
        /// and receives the add, copy, set and remove notifications.
        /// </summary>
        private Config _Config;

        //The List of child elements
        private IList<Element> _Children;

        //The XmlElement for the element
        private XmlElement _XmlElement;

        /// <summary>
        /// Once set by Dispose, the accessors that call AssertNotDisposed throw; ChildCount,
        /// GetChild, ChildrenInternal, TagName and the raw attribute reads do not check it.
        /// </summary>
        private bool _IsDisposed;
        /// <summary>
        /// Parsed enum values keyed by attribute name only, filled by GetEnumAttribute, evicted per
        /// name on set or remove and emptied by LoadFromMergedXml.
        /// </summary>
        private readonly ConcurrentDictionary<string, ValueType> _objectCache;

	    /// <summary>
	    /// Subclass factory that maps a child tag name to the concrete Element type; it also builds
	    /// the throwaway probes in GetChildElementType and FindChildElement.
	    /// </summary>
	    protected abstract Element CreateChildElement(string tagName);

	    //Constructs a new Element Object
        protected Element()
        {
            _Children = new List<Element>();
            _IsDisposed = false;
            _objectCache = new ConcurrentDictionary<string, ValueType>();
        }

        /// <summary>
        ///     Gets the NodeId of the XmlNode.
        /// </summary>
        internal long NodeId
        {
            // Parsed from the nodeId attribute when loaded from XML, or obtained from Config and
            // written back as that attribute when created by LoadNew.
            get { return _NodeId; }
        }

        internal string TagName
        {
            get { return _XmlElement.Name; }
        }

        /// <summary>
        /// Unlike Children, this skips the disposal check.
        /// </summary>
        internal IEnumerable<Element> ChildrenInternal
        {
            get { return _Children; }
        }

        ///<summary>
        ///    Disposes the element and all of its children.
        ///</summary>
        internal void Dispose()
        {
            // Children throws once _IsDisposed is set, so the subtree is disposed before this flag
            // is; a second Dispose on the same element therefore throws InvalidOperationException.
            // The XML is left untouched.
            foreach (Element child in Children)
            {
                child.Dispose();
            }
            _IsDisposed = true;
        }

        internal void LoadFromMergedXml(Config configuration, Element parent, XmlElement xmlElement)
        {
            // Builds this element and, recursively, one child Element per XmlElement child,
            // skipping text and comment nodes. The nodeId attribute must be present and numeric,
            // or long.Parse throws FormatException.
            _objectCache.Clear();
            _NodeId = long.Parse(xmlElement.GetAttribute("nodeId"));
            _XmlElement = xmlElement;

            foreach (XmlNode child in xmlElement.ChildNodes)
            {
                if (child is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement) child;
                    // The factory picks the child class from the tag, and the child receives the
                    // configuration directly because this element's own _Config is only set below.
                    Element childElement = CreateChildElement(childXmlElement.Name);
                    childElement.LoadFromMergedXml(configuration, this, childXmlElement);
                    _Children.Add(childElement);
                }
            }

            _Parent = parent;
            _Config = configuration;

            // Runs after every child has loaded, so an ordered parent's sort sees the full list.
            OnAfterLoadFromXml();
        }

		private void AssertNotDisposed()
		{
			if (_IsDisposed)
			{
				throw new InvalidOperationException(LocalizedStringWrapper.Error_Disposed);
			}
		}

		private void AssertIsWritable()
		{
			// Disposal is checked first, so a disposed element reports disposal rather than
			// read-only state.
			AssertNotDisposed();

			if (!_Config.IsWritable)
			{
				throw new InvalidOperationException(LocalizedStringWrapper.Error_NotWritable);
			}
		}

	    /// <summary>
	    /// Tags that AppendExistingAsChild adds to a newly created element of this type and that
	    /// CheckDefaultChildRemoval may protect; null means none.
	    /// </summary>
	    protected virtual IList<string> GetDefaultChildTags()
	    {
		    return null;
	    }

	    private void LoadNew(Config configuration, string tagName, Element parent)
	    {
		    _Config = configuration;
		    // Unlike LoadFromMergedXml, the XML is created fresh and, when a parent is given,
		    // appended at the end of the parent's XML children; with a null parent, as in
		    // FindChildElement, the element stays detached from the document.
		    _XmlElement = configuration.CreateNewXmlElement(tagName);
		    _Parent = parent;
		    if (_Parent != null)
		    {
			    _Parent._XmlElement.AppendChild(_XmlElement);
		    }

		    // The new id is stored as the nodeId attribute so the XML can later be reloaded
		    // through LoadFromMergedXml.
		    _NodeId = configuration.GetNewNodeId();

		    _XmlElement.SetAttribute("nodeId", _NodeId.ToString());
	    }

		//Compares this element with another one by tag name and identifier values
		private bool CompareTo(IEditableElement obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			string thisValue = TagName;
			string otherValue = obj.TagName;
			if (thisValue != null || otherValue != null)
			{
				if ((thisValue == null) ^ (otherValue == null))
				{
					return false;
				}
				if (!thisValue.Equals(otherValue))
				{
					return false;
				}
			}

			// Identifiers come from this element's type and are read with GetAttributeValue, which
			// yields an empty string for a missing attribute, so two elements that both lack an
			// identifier match on it. Example: tag Connection with identifier name; name=A against
			// name=A is equal, against name=B it is not.
			IEnumerable<string> identifiers = ((IEditableElement) this).GetIdentifiers();
			foreach (string identifier in identifiers)
			{
				thisValue = GetAttributeValue(identifier);
				otherValue = obj.GetAttributeValue(identifier);
				if (thisValue != null || otherValue != null)
				{
					if ((thisValue == null) ^ (otherValue == null))
					{
						return false;
					}
					if (!thisValue.Equals(otherValue))
					{
						return false;
					}
				}
			}

			return true;
		}

		#region Sort Methods
		/// <summary>
		/// Hidden sort key of a child in an ordered parent; it is read through GetStringAttribute
		/// and written through SetStringAttribute, so writes need a writable configuration and fire
		/// the usual hooks.
		/// </summary>
		private string Ordinal
		{
			get { return GetStringAttribute("ordinal"); }
			set { SetStringAttribute("ordinal", value); }
		}

		/// <summary>
		/// Array.Sort is not stable, so the original position breaks ties between equal ordinals
		/// and equal keys keep their order.
		/// </summary>
		private struct SortStabilizer : IComparable<SortStabilizer>
		{
			public readonly Element Element;

            //Represent the Original ordering of the Elements. Used to stabilized the sort
			public readonly int Index;

			public SortStabilizer(Element element, int index)
			{
				Element = element;
				Index = index;
			}

			public int CompareTo(SortStabilizer that)
			{
				int result = CompareOrdinals(Element.Ordinal, that.Element.Ordinal);
				if (result == 0)
				{
					return Index.CompareTo(that.Index);
				}
				return result;
			}
		}

        //Sorts the Children of the Elements;
		private void SortChildren()
		{
			// Reorders only the in-memory child list; the XML child order is not changed.
			var stabilizers = new SortStabilizer[_Children.Count];
			for (int i = 0; i < stabilizers.Length; ++i)
			{
				stabilizers[i] = new SortStabilizer(_Children[i], i);
			}

			Array.Sort(stabilizers);

			for (int i = 0; i < stabilizers.Length; ++i)
			{
				_Children[i] = stabilizers[i].Element;
			}
		}

		/// <summary>
		/// Gives the child at childIndex an ordinal between its nearest neighbours that already
		/// have one, also assigning ordinals to the null-ordinal children in that gap.
		/// </summary>
		private void SetChildOrdinalFromOrder(int childIndex)
		{
		    string before;
		    string after;

            //Find the child previous to this one with a Non-NULL ordinal
			var beforeIndex = -1;
			// The defaults stand for no neighbour: with -1 and Count the bounds stay null, which
			// CreateOrdinalBetween treats as before everything and after everything.
			var afterIndex = _Children.Count;

			before = null;
			for (int i = childIndex - 1; i >= 0; --i)
			{
				before = _Children[i].Ordinal;
				if (before != null)
				{
					beforeIndex = i;
					break;
				}
			}

			after = null;
			for (int i = childIndex + 1; i < _Children.Count; ++i)
			{
				after = _Children[i].Ordinal;
				if (after == before)
				{
					//This can happen if there are two duplicate ordinals - we're behaving defensively.
					after = null;
				}
				if (after != null)
				{
					afterIndex = i;
					break;
				}
			}

			// Any items between beforeIndex and afterIndex must be sorted
			// between those two values. Recompute them now.
			string current = before;
			// Each child in the gap gets an ordinal between the one just assigned and after, so
			// they rise in order. Example: ordinals m, null, null with childIndex 1: before is m,
			// after is null (treated as z), so the two children get s and then v.
			for (int i = beforeIndex + 1; i < afterIndex; ++i)
			{
				_Children[i].Ordinal = current = CreateOrdinalBetween(current, after);
			}
		}

		private void SetAllChildOrdinals()
		{
			// CompareOrdinals puts null first, so after the sort every child without an ordinal
			// leads the list; the first null found fills all of them in one call, and the later
			// ones are skipped because they then have ordinals.
			SortChildren();

			for (int i = 0; i < _Children.Count; ++i)
			{
				if (_Children[i].Ordinal == null)
				{
					SetChildOrdinalFromOrder(i);
				}
			}
		}

		#region Ordinals Helper Functions
		//The following are helper methods that help manipulate Ordinals (strings)

		//Compares two ordinals in a null-safe manner
		private static int CompareOrdinals(string a, string b)
		{
			if (a == null)
			{
				return (b == null) ? 0 : -1;
			}
			else if (b == null)
			{
				return 1;
			}

			// Ordinals compare as base-26 fractions with a as the zero digit; a null ordinal sorts
			// before any string. Characters compare by code, so the letters are expected in lower
			// case.
			int commonLength = Math.Min(a.Length, b.Length);
			for (int i = 0; i < commonLength; ++i)
			{
				int c = a[i].CompareTo(b[i]);
				if (c != 0)
				{
					return c;
				}
			}

			// Trailing a characters are zeros and do not change the value: b equals ba and baa,
			// while b is less than bc.
			for (int i = commonLength; i < a.Length; ++i)
			{
				if (a[i] != 'a')
				{
					return 1;
				}
			}

			for (int i = commonLength; i < b.Length; ++i)
			{
				if (b[i] != 'a')
				{
					return -1;
				}
			}

			return 0;
		}

        /// <summary>
        /// Creates an ordinal that sorts between the two given ordinals.
        /// Precondition: before must be before after, and if equal, they must be a
        /// well-formatted ordinal.
        /// </summary>
        /// <param name="before"></param>
        /// <param name="after"></param>
        /// <returns></returns>
		public static string CreateOrdinalBetween(string before, string after)
		{
			// A missing lower bound is the empty string, or zero, and a missing upper bound is z;
			// both bounds are lower-cased.
			before = before ?? String.Empty;
			after = after ?? "z";

			before = before.ToLower();
			after = after.ToLower();

			// Padding with a, the zero digit, gives both strings the same number of digits without
			// changing their values.
			var length = Math.Max(before.Length, after.Length);
			before = before + new String('a', length - before.Length);
			after = after + new String('a', length - after.Length);

			var result = before.Substring(0, length).ToCharArray();

			// Adds the two fractions digit by digit from the right; a carry left after the first
			// digit means the sum reached 1 or more.
			int carry = 0;
			for (int i = length - 1; i >= 0; --i)
			{
				int val = before[i] - 'a' + (after[i] - 'a') + carry;
				carry = val / 26;
				val %= 26;
				result[i] = (char) (val + 'a');
			}

			// Halves the sum from the left, feeding that carry into the first digit as 26 and
			// passing each odd remainder down; a remainder left at the end means the exact
			// midpoint needs one more digit, half of 26.
			for (int i = 0; i < length; ++i)
			{
				int val = result[i] - 'a' + 26 * carry;
				carry = val % 2;
				val /= 2;
				result[i] = (char) (val + 'a');
			}

			string mergeResult = new String(result);
			// When dropping that half digit leaves a value equal to a bound, n (13) is appended.
			// Example: between a and b the sum is b, halving gives a with remainder 1, and a
			// equals before, so the result is an.
			if (carry != 0 && (mergeResult == before || mergeResult == after))
			{
				mergeResult += "n";
			}
			else
			{
				// Otherwise the result is cut after the first digit that differs from both bounds.
				// Example: with no bounds, a and z sum to z and halving gives m, so the first
				// child of an empty ordered list gets m; between m and z the result is s.
				for (int i = 0; i < length; ++i)
				{
					if (mergeResult[i] != before[i] && mergeResult[i] != after[i])
					{
						mergeResult = mergeResult.Substring(0, i + 1);
						break;
					}
				}
			}

			return mergeResult;
		}

		public Type GetChildElementType(string tagName)
		{
			// Builds a throwaway child through the factory only to report its runtime type.
			return this.CreateChildElement(tagName).GetType();
		}
		#endregion
		#endregion

		#region Virtual Methods

		//Called after a Config Element has been loaded from the XML
		protected virtual void OnAfterLoadFromXml()
		{
			// Restores the ordinal order in the child list after load, since the XML order of the
			// children may differ from it.
			if (AreChildrenOrdered)
				SortChildren();
		}

		//Gets the Pretty Name of the Element - if the Element has an Identifier, include it too.
		protected virtual string GetPrettyName()
		{
			// Produces the tag alone when the type declares no identifiers, else the tag plus
			// name=value pairs in identifier name order, such as Connection (name=Main, port=80);
			// the first flag turns true once the opening bracket is written.
			IEnumerable<string> identifierList = ((IEditableElement) this).GetIdentifiers();
			if (!identifierList.Any())
				return TagName;

			StringBuilder result = new StringBuilder();
			result.Append(TagName);
			bool first = false;
			foreach (string identifier in identifierList)
			{
				string idVal = GetAttributeValue(identifier);
				if (idVal != null)
				{
					if (!first)
					{
						first = true;
						result.Append(" (");
					}
					else
					{
						result.Append(", ");
					}

					result.AppendFormat("{0}={1}", identifier, idVal);
				}
			}

			if (first)
			{
				result.Append(")");
			}

			return result.ToString();
		}

		protected virtual IList<string> GetPossibleNewChildTagNames()
		{
			return null;
		}

		public virtual bool AreChildrenOrdered
		{
			get { return false; }
		}
		#endregion

		#region Protected Methods

		protected string GetStringAttribute(string attributeName)
		{
			AssertNotDisposed();

			// Each present value passes through the RSA decrypt call of a new EncryptionManager,
			// so values stored by SetStringAttributeEncrypted come back decrypted; a missing
			// attribute gives null without that call.
			if (_XmlElement.HasAttribute(attributeName))
			{
				var attrValue = _XmlElement.GetAttribute(attributeName);

				// Decrypt encrypted configuration element attribute
				var encryptionManager = new EncryptionManager<RSAEncryption>();
				attrValue = encryptionManager.Algorithm.Decrypt(attrValue, true);
				
				return attrValue;
			}
			return null;
		}

		protected int? GetIntAttribute(string attributeName)
		{
			AssertNotDisposed();

			if (_XmlElement.HasAttribute(attributeName))
			{
				var attrValue = _XmlElement.GetAttribute(attributeName);

				// A missing or empty attribute gives null, which the overloads with a default turn
				// into that default.
				if (attrValue != string.Empty)
				{
					try
					{
						// Parses with the current culture, unlike the float and decimal reads; bad
						// text is rethrown as FormatException naming element, attribute and value,
						// while a value outside the int range raises OverflowException unchanged.
						return Int32.Parse(attrValue);
					}
					catch (FormatException e)
					{
						throw new FormatException(
							String.Format(LocalizedStringWrapper.Error_InvalidValueInt, _XmlElement.Name, attributeName, attrValue), e);
					}
				}
			}

			return null;
		}

		protected double? GetFloatAttribute(string attributeName)
		{
			AssertNotDisposed();

			if (_XmlElement.HasAttribute(attributeName))
			{
				var attrValue = _XmlElement.GetAttribute(attributeName);

				if (attrValue != string.Empty)
				{
					try
					{
						// NumberStyles.Any with the invariant culture accepts forms such as
						// 1,234.5, 1e3 or a leading sign; this read and GetDoubleAttribute behave
						// the same.
						return Double.Parse(attrValue, NumberStyles.Any, CultureInfo.InvariantCulture);
					}
					catch (FormatException e)
					{
						throw new FormatException(
							String.Format(LocalizedStringWrapper.Error_InvalidValueFloat, _XmlElement.Name, attributeName, attrValue),
							e);
					}
				}
			}

			return null;
		}

		protected decimal? GetDecimalAttribute(string attributeName)
		{
			AssertNotDisposed();

			if (_XmlElement.HasAttribute(attributeName))
			{
				var attrValue = _XmlElement.GetAttribute(attributeName);

				if (attrValue != string.Empty)
				{
					try
					{
						return Decimal.Parse(attrValue, NumberStyles.Any, CultureInfo.InvariantCulture);
					}
					catch (FormatException e)
					{
						throw new FormatException(
							String.Format(LocalizedStringWrapper.Error_InvalidValueFloat, _XmlElement.Name, attributeName, attrValue),
							e);
					}
				}
			}

			return null;
		}

		protected double? GetDoubleAttribute(string attributeName)
		{
			AssertNotDisposed();

			if (_XmlElement.HasAttribute(attributeName))
			{
				var attrValue = _XmlElement.GetAttribute(attributeName);

				if (attrValue != string.Empty)
				{
					try
					{
						return Double.Parse(attrValue, NumberStyles.Any, CultureInfo.InvariantCulture);
					}
					catch (FormatException e)
					{
						throw new FormatException(
							String.Format(LocalizedStringWrapper.Error_InvalidValueFloat, _XmlElement.Name, attributeName, attrValue),
							e);
					}
				}
			}
			return null;
		}

		protected bool? GetBoolAttribute(string attributeName)
		{
			AssertNotDisposed();

			if (_XmlElement.HasAttribute(attributeName))
			{
				var attrValue = _XmlElement.GetAttribute(attributeName);

				if (attrValue != string.Empty)
				{
					try
					{
						// Boolean.Parse accepts true or false in any letter case; other text, such
						// as 1 or yes, ends in the wrapped FormatException.
						return Boolean.Parse(attrValue);
					}
					catch (FormatException e)
					{
						throw new FormatException(
							String.Format(LocalizedStringWrapper.Error_InvalidValueBool, _XmlElement.Name, attributeName, attrValue), e
							);
					}
				}
			}

			return null;
		}

		protected char? GetCharAttribute(string attributeName)
		{
			AssertNotDisposed();

			if (_XmlElement.HasAttribute(attributeName))
			{
				var attrValue = _XmlElement.GetAttribute(attributeName);

				// Only the first character is kept, so xyz reads as x, and an empty value gives
				// null.
				if (attrValue.Length >= 1)
				{
					try
					{
						return char.Parse(attrValue.Substring(0, 1));
					}
					catch (FormatException e)
					{
						throw new FormatException(
							String.Format(LocalizedStringWrapper.Error_InvalidValueChar, _XmlElement.Name, attributeName, attrValue), e
							);
					}
				}
			}

			return null;
		}

		protected T? GetEnumAttribute<T>(string attributeName) where T : struct
		{
			AssertNotDisposed();

			// Parsed enum values are cached per attribute name. A missing or empty attribute
			// caches null, so it stays null until SetStringAttribute or RemoveAttribute evicts the
			// entry. A parse failure throws from the factory, so nothing is cached and the next
			// read parses again.
			var value = _objectCache.GetOrAdd(attributeName, attribute =>
			{
				if (typeof (T).IsEnum)
				{
					if (_XmlElement.HasAttribute(attribute))
					{
						var attrValue = _XmlElement.GetAttribute(attribute);

						if (attrValue != string.Empty)
						{
							try
							{
								// Parsing ignores letter case and also accepts the enum's numeric
								// value.
								return (ValueType) Enum.Parse(typeof (T), _XmlElement.GetAttribute(attribute), true);
							}
							catch (ArgumentException e)
							{
								throw new FormatException(string.Format(LocalizedStringWrapper.Error_InvalidEnum, _XmlElement.Name,
									attribute, attrValue, typeof (T).Name), e);
							}
						}
					}
				}
				else
				{
					// Thrown from inside the factory, so nothing is cached for a non-enum T.
					throw new ArgumentException("Type " + typeof (T).FullName + " is not an enum type");
				}
				return null;
			});

			if (value != null)
			{
				// The cached boxed value is unboxed to T.
				return (T) value;
			}
			return null;
		}

		protected string GetStringAttribute(string attributeName, string defaultValue)
		{
			// These overloads return the default only when the nullable read gives null; parse
			// errors still throw.
			return GetStringAttribute(attributeName) ?? defaultValue;
		}

		protected int GetIntAttribute(string attributeName, int defaultValue)
		{
			return GetIntAttribute(attributeName) ?? defaultValue;
		}

		protected double GetFloatAttribute(string attributeName, double defaultValue)
		{
			return GetFloatAttribute(attributeName) ?? defaultValue;
		}

		protected decimal GetDecimalAttribute(string attributeName, decimal defaultValue)
		{
			return GetDecimalAttribute(attributeName) ?? defaultValue;
		}

		protected double GetDoubleAttribute(string attributeName, double defaultValue)
		{
			return GetDoubleAttribute(attributeName) ?? defaultValue;
		}

		protected char GetCharAttribute(string attributeName, char defaultValue)
		{
			return GetCharAttribute(attributeName) ?? defaultValue;
		}

		protected bool GetBoolAttribute(string attributeName, bool defaultValue)
		{
			return GetBoolAttribute(attributeName) ?? defaultValue;
		}

		protected T GetEnumAttribute<T>(string attributeName, T defaultValue) where T : struct
		{
			return GetEnumAttribute<T>(attributeName) ?? defaultValue;
		}

		protected Config Config
		{
			get
			{
				AssertNotDisposed();
				return _Config;
			}
		}

		protected IEnumerable<Element> Children
		{
			get
			{
				AssertNotDisposed();
				return _Children;
			}
		}

		protected Element Parent
		{
			get
			{
				AssertNotDisposed();
				return _Parent;
			}
		}

		/// <summary>
		/// Iterates the live list lazily without the disposal check; adding or removing children
		/// while enumerating ends the enumeration with InvalidOperationException.
		/// </summary>
		protected IEnumerable<T> GetFilteredChildren<T>() where T : Element
		{
			foreach (var testChild in _Children)
			{
				if (testChild is T)
				{
					yield return (T) testChild;
				}
			}
		}

		/// <summary>
		/// ChildCount and GetChild read the list directly; for the List held here, GetChild throws
		/// ArgumentOutOfRangeException for an index outside 0 to Count minus 1.
		/// </summary>
		protected int ChildCount
		{
			get { return _Children.Count; }
		}

		protected Element GetChild(int index)
		{
			return _Children[index];
		}
		#endregion

		/// <summary>
		/// Returns the position in the parent's in-memory list, the order kept by sorting,
		/// appending and MoveChild rather than the XML order; the root and children of unordered
		/// parents throw InvalidOperationException.
		/// </summary>
		public int GetChildIndex()
		{
			var parent = Parent;
			if (parent == null)
			{
				throw new InvalidOperationException(LocalizedStringWrapper.Error_RootOrdinal);
			}
			if (parent.AreChildrenOrdered)
			{
				return _Parent._Children.IndexOf(this);
			}
			throw new InvalidOperationException(LocalizedStringWrapper.Error_NoOrdering);
		}

		protected void RemoveChild(Element child)
		{
			// Checks run before any change: writable configuration, a live child, and this element
			// as its parent; OnBeforeRemoveChild can then veto or throw.
			AssertIsWritable();
			child.AssertNotDisposed();

			if (child.Parent != this)
			{
				throw new InvalidOperationException(LocalizedStringWrapper.Error_NotAChild);
			}

			if (OnBeforeRemoveChild(child))
			{
				// Config is notified while the child is still in the list and in the XML.
				_Config.OnBeforeRemoveElement(this, child);

				_Children.Remove(child);
				_XmlElement.RemoveChild(child._XmlElement);
				child._Parent = null;

				OnAfterRemoveChild(child);

				// The removed subtree is disposed last, after the after-hook has seen it, so later
				// use of the removed objects throws.
				child.Dispose();
			}
		}

		protected void RemoveFromParent()
		{
			// Parent must not be null, so this is not for the root; the removal runs under the
			// parent's writability check and hooks.
			Parent.RemoveChild(this);
		}

		#region Adding Elements
		/// <summary>
		/// This method adds a new child element by the tag name. The function determines if the 
		/// the new child element is allowed to be added eg. Multiple database connections are 
		/// not allowed etc.<para/>
		/// It also allows immediately pass these new objects to further methods which need it. 
		/// Every time a new child element is created, the child element is checked for default 
		/// children that are to be added by default.
		/// </summary>
		/// <param name="tagName">The tag name of the new element to be added.</param>
		/// <returns>The newly added child element.</returns>
		protected Element AppendNewChild(string tagName)
		{
			var child = CreateChildElement(tagName);
			return AppendExistingAsChild(child, tagName);
		}

		protected Element AppendExistingAsChild(Element child, string tagName)
		{
			// A veto from OnBeforeAddChild returns null and leaves the supplied child unloaded and
			// unattached. The tagName given here, not the child's class, names the new XML
			// element.
			AssertIsWritable();
			
			if (OnBeforeAddChild(tagName))
			{
				_Children.Add(child);
				child.LoadNew(_Config, tagName, this);
				OnAfterAddChild(child);
				_Config.OnAfterAddElement(this, child);
				// Default children are added after Config has seen the new child, and each of
				// those appends runs this same path on the child, so defaults of defaults are
				// created as well.
				CheckDefaultChildren(child);

				// The new child is last in the list, so its ordinal falls between the last
				// existing ordinal and z.
				if (AreChildrenOrdered)
				{
					SetChildOrdinalFromOrder(_Children.Count - 1);
				}
				return child;
			}
			return null;
		}
		#endregion

		//This helper method creates the Default Children of a Child Element that is 
		//defined. By Defauls, no children are created.
		private void CheckDefaultChildren(Element child)
		{
			// Skipped while this element is inside CopyFromXml. A default tag is appended only
			// when the child has no child with that tag yet, so a tag listed twice is added once.
			if (!_isCopyingNodes)
			{
				var defaultChildList = child.GetDefaultChildTags();
				if (defaultChildList != null)
				{
					foreach (var defaultTag in defaultChildList)
					{
						if (child.ChildCount == 0 || !child.Children.Any(x => x.TagName == defaultTag))
						child.AppendNewChild(defaultTag);
					}
				}
			}
		}

		protected Element CopyAndAppend(Element elementToCopy)
		{
			// Unlike AppendExistingAsChild, the copy is built from a deep clone of the source XML,
			// gets no default children and is reported to Config through OnAfterCopyElement with
			// the copy number.
			XmlElement elementNodeToBeCopied = elementToCopy._XmlElement;

			//Clone the node
			var copiedXmlNode = (XmlElement) elementNodeToBeCopied.Clone();

			//Find the Copy Number to granted unique NodeIds
			long copyNumber = _Config.GenerateCopyNumber();

			//Increment the Copy Nodes
			Utilities.IncrementCopyNodes(elementNodeToBeCopied, copiedXmlNode, copyNumber);

			if (OnBeforeAddChild(copiedXmlNode.Name))
			{
				var newElement = CreateChildElement(copiedXmlNode.Name);
				// The clone is loaded before it is attached to this element's XML, so its nodeId
				// attribute must parse here.
				newElement.LoadFromMergedXml(_Config, this, copiedXmlNode);
				_XmlElement.AppendChild(copiedXmlNode);
				_Children.Add(newElement);

				OnAfterAddChild(newElement);

				_Config.OnAfterCopyElement(elementToCopy, this, copyNumber);

				if (AreChildrenOrdered)
				{
					SetChildOrdinalFromOrder(_Children.Count - 1);
				}

				return newElement;
			}
			return null;
		}

		#region Setting Attributes
		protected void SetStringAttribute(string attributeName, string attributeValue)
		{
			AssertIsWritable();

			// A null value removes an existing attribute through RemoveAttribute and its hooks; a
			// null for a missing attribute, or a value equal to the stored text, changes nothing
			// and fires no hooks.
			if (_XmlElement.HasAttribute(attributeName) && attributeValue == null)
			{
				RemoveAttribute(attributeName);
				return;
			}

			string formerValue = _XmlElement.HasAttribute(attributeName) ? _XmlElement.GetAttribute(attributeName) : null;

			if (formerValue != attributeValue)
			{
				if (OnBeforeSetAttribute(attributeName, attributeValue, formerValue))
				{
					// The element's own hook can veto first, then the parent's; either veto leaves
					// the XML unchanged without an error.
					if ((_Parent == null) || _Parent.OnBeforeChildSetAttribute(this, attributeName, attributeValue, formerValue))
					{
						_XmlElement.SetAttribute(attributeName, attributeValue);
						ValueType valueType;
						// The cached enum for this name is dropped so the next GetEnumAttribute
						// parses the new text.
						_objectCache.TryRemove(attributeName, out valueType);

						OnAfterSetAttribute(attributeName, attributeValue, formerValue);
						if (_Parent != null)
						{
							// The parent's default hook enforces unique identifiers among siblings
							// and throws on a clash; it runs after the new value is already in the
							// XML and before Config is told.
							_Parent.OnAfterChildSetAttribute(this, attributeName, attributeValue, formerValue);
						}
						_Config.OnAfterSetAttribute(this, attributeName, attributeValue);
					}
				}
			}
		}

		protected void SetStringAttributeEncrypted(string attributeName, string attributeValue)
		{
			var encryptionManager = new EncryptionManager<RSAEncryption>();
			// The text is encrypted before the normal set path, so hooks, Config and the XML all
			// see the encrypted form.
			SetStringAttribute(attributeName, encryptionManager.Algorithm.Encrypt(attributeValue));
		}

		protected void SetIntAttribute(string attributeName, int? attributeValue)
		{
			// A null value removes the attribute; each typed setter below follows the same pattern
			// and formats with the invariant culture.
			if (attributeValue == null)
			{
				RemoveAttribute(attributeName);
			}
			else
			{
				// Example: 1234 is stored as 1234, and in the double setters 1.5 is stored as 1.5
				// even where the current culture uses a decimal comma.
				SetStringAttribute(attributeName, String.Format(CultureInfo.InvariantCulture, "{0}", attributeValue));
			}
		}

		protected void SetDoubleAttribute(string attributeName, double? attributeValue)
		{
			if (attributeValue == null)
			{
				RemoveAttribute(attributeName);
			}
			else
			{
				SetStringAttribute(attributeName, String.Format(CultureInfo.InvariantCulture, "{0}", attributeValue));
			}
		}

		protected void SetFloatAttribute(string attributeName, double? attributeValue)
		{
			if (attributeValue == null)
			{
				RemoveAttribute(attributeName);
			}
			else
			{
				SetStringAttribute(attributeName, String.Format(CultureInfo.InvariantCulture, "{0}", attributeValue));
			}
		}

		protected void SetDecimalAttribute(string attributeName, decimal? attributeValue)
		{
			if (attributeValue == null)
			{
				RemoveAttribute(attributeName);
			}
			else
			{
				SetStringAttribute(attributeName, String.Format(CultureInfo.InvariantCulture, "{0}", attributeValue));
			}
		}

		protected void SetBoolAttribute(string attributeName, bool? attributeValue)
		{
			if (attributeValue == null)
			{
				RemoveAttribute(attributeName);
			}
			else
			{
				// Booleans are stored as True or False, which GetBoolAttribute parses back.
				SetStringAttribute(attributeName, String.Format(CultureInfo.InvariantCulture, "{0}", attributeValue));
			}
		}

		protected void SetEnumAttribute(string attributeName, Enum attributeValue)
		{
			if (attributeValue == null)
			{
				RemoveAttribute(attributeName);
			}
			else
			{
				// An enum is stored by its name, such as Red, or by its number when the value has
				// no name.
				SetStringAttribute(attributeName, String.Format(CultureInfo.InvariantCulture, "{0}", attributeValue));
			}
		}

		protected void SetCharAttribute(string attributeName, char? attributeValue)
		{
			if (attributeValue == null)
			{
				RemoveAttribute(attributeName);
			}
			else
			{
				SetStringAttribute(attributeName, String.Format(CultureInfo.InvariantCulture, "{0}", attributeValue));
			}
		}
		#endregion

		#region Removing Attributes
		protected void RemoveAttribute(string attributeName)
		{
			// Unlike SetStringAttribute, Config is notified before the attribute goes and not
			// afterwards, and the hooks run even when the attribute is absent.
			AssertIsWritable();
			if (OnBeforeRemoveAttribute(attributeName))
			{
				if ((_Parent == null) || _Parent.OnBeforeChildRemoveAttribute(this, attributeName))
				{
					_Config.OnBeforeRemoveAttribute(this, attributeName);
					_XmlElement.RemoveAttribute(attributeName);
					ValueType valueType;
					_objectCache.TryRemove(attributeName, out valueType);
					OnAfterRemoveAttribute(attributeName);
					if (_Parent != null)
					{
						_Parent.OnAfterChildRemoveAttribute(this, attributeName);
					}
				}
			}
		}
		#endregion

		protected void MoveChild(Element child, int newIndex)
		{
			AssertIsWritable();
			if (!AreChildrenOrdered)
			{
				throw new InvalidOperationException(LocalizedStringWrapper.Error_NoOrdering);
			}
			if (child.Parent != this)
			{
				throw new InvalidOperationException(LocalizedStringWrapper.Error_NotAChild);
			}

			// The range is checked against the current count, which the remove and insert that
			// follow leave unchanged; the XML order is not changed.
			if (newIndex < 0 || newIndex >= _Children.Count)
			{
				throw new IndexOutOfRangeException();
			}

			_Children.Remove(child);
			_Children.Insert(newIndex, child);
			// Example: ordinals b, m, s with the s child moved to index 0: no neighbour before, b
			// after, so it gets an, because the empty lower bound pads to a and the midpoint of a
			// and b is an.
			SetChildOrdinalFromOrder(newIndex);
		}

        #region Virtual Methods
        protected virtual void OnAfterRemoveChild(Element child)
        {            
        }

        protected virtual bool OnBeforeRemoveChild(Element child)
        {
            // Overrides that return without calling this base lose the default-child protection.
            CheckDefaultChildRemoval(child);
            return true;
        }

		protected virtual bool IsNoRemovalForDefaultChildren
		{
			get { return false; }
		}

		private void CheckDefaultChildRemoval(Element child)
		{
			// When IsNoRemovalForDefaultChildren is true, removing a child whose tag is among this
			// element's default tags throws, which stops RemoveChild before anything changes.
			if (IsNoRemovalForDefaultChildren)
			{
				var defaultChildList = GetDefaultChildTags();
				if (defaultChildList != null && defaultChildList.Contains(child.TagName))
				{
					throw new Exception("Cannot remove default node: " + child.TagName);
				}
			}
		}

        protected virtual void OnAfterAddChild(Element child)
        {
        }

        protected virtual bool OnBeforeAddChild(string tagName)
        {
            return true;
        }

		protected virtual void OnAfterSetAttribute(string attributeName, string attributeValue, string formerValue)
		{
		}

		protected virtual bool OnBeforeSetAttribute(string attributeName, string attributeValue, string currentValue)
		{
			return true;
		}

		protected virtual void OnAfterRemoveAttribute(string attributeName)
		{
		}

		protected virtual bool OnBeforeRemoveAttribute(string attributeName)
		{
			return true;
		}

		protected virtual void OnAfterChildSetAttribute(Element child, string attributeName, string attributeValue, string formerValue)
		{
			// Only identifier attributes with a non-empty value are checked; a sibling with the
			// same tag and the same values for every identifier counts as a duplicate.
			if (!child.IsIdentifier(attributeName))
			{
				return;
			}

			if (string.IsNullOrEmpty(attributeValue))
			{
				return;
			}

			if (FindDuplicate(child) != null)
			{
				throw new Exception(string.Format(LocalizedStringWrapper.Error_DuplicateLookupKey, attributeName, attributeValue));
			}
		}

		private IEditableElement FindDuplicate(IEditableElement element)
		{
			// Uses CompareTo on each sibling, skipping the element itself by reference.
			foreach (var child in Children)
			{
				if (!ReferenceEquals(element, child) && child.CompareTo(element))
				{
					return child;
				}
			}

			return null;
		}

		IEditableElement IEditableElement.FindChildElement(string name, Dictionary<string, string> attributes)
		{
			// Builds a detached probe of the requested type, copies in the identifier values found
			// in attributes and searches the children for a sibling equal to it; identifiers not
			// in the dictionary stay unset and compare as empty.
			var element = CreateChildElement(name);
			// The probe takes a new node id and is never attached to this element, but its
			// attribute writes go through SetStringAttribute, so a writable configuration is
			// needed and Config is notified of them.
			element.LoadNew(_Config, name, null);
			var identifiers = ((IEditableElement) element).GetIdentifiers();
			foreach (var id in identifiers)
			{
				if (attributes.ContainsKey(id))
				{
					((IEditableElement) element).SetAttribute(id, attributes[id]);
				}
			}
			return FindDuplicate(element);
		}

		protected virtual bool OnBeforeChildSetAttribute(Element child, string attributeName, string attributeValue,
		                                                 string currentValue)
		{
			return true;
		}

		protected virtual void OnAfterChildRemoveAttribute(Element child, string attributeName)
		{
		}

		protected virtual bool OnBeforeChildRemoveAttribute(Element child, string attributeName)
		{
			return true;
		} 
        #endregion

		#region IEditableInterface
		string IEditableElement.DisplayName
		{
			get { return GetPrettyName(); }
		}

		IEnumerable<IEditableElement> IEditableElement.Children
		{
			get
			{
				foreach (var child in _Children)
				{
					yield return child;
				}
			}
		}

		string IEditableElement.TagName
		{
			get { return _XmlElement.Name; }
		}

		IEnumerable<string> IEditableElement.GetCurrentAttributeNames()
		{
			// The nodeId, nextNodeId and ordinal bookkeeping attributes are hidden from editors
			// and from CopyToXml.
			foreach (XmlAttribute attribute in _XmlElement.Attributes)
			{
				switch (attribute.Name)
				{
					//Internal attributes of the Configuration.
					case "nodeId":
					case "nextNodeId":
					case "ordinal":
						continue;

					default:
						yield return attribute.Name;
						break;
				}
			}
		}

		string IEditableElement.GetAttributeValue(string attributeName)
		{
			// Both reads return the raw stored text, still encrypted where it was stored
			// encrypted, and an empty string for a missing attribute.
			return _XmlElement.GetAttribute(attributeName);
		}

		internal string GetAttributeValue(string attributeName)
		{
			return _XmlElement.GetAttribute(attributeName);
		}

		IEditableElement IEditableElement.Parent
		{
			get { return _Parent; }
		}

		void IEditableElement.RemoveChild(IEditableElement child)
		{
			RemoveChild((Element) child);
		}

		IEditableElement IEditableElement.AppendNewChild(string tagName)
		{
			return AppendNewChild(tagName);
		}

		string IEditableElement.SetAttribute(string name, object value)
		{
			// Dispatches on the runtime type of value, which must not be null; every integer type
			// is cast to int and stored through SetIntAttribute.
			var type = value.GetType();

			if (type == typeof (string))
			{
				SetStringAttribute(name, (string) value);
			}
			else if (type == typeof (int))
			{
				SetIntAttribute(name, (int) value);
			}
			else if (type == typeof (long))
			{
				SetIntAttribute(name, (int)((long)value));
			}
			else if (type == typeof (short))
			{
				SetIntAttribute(name, (int) (short) value);
			}
			else if (type == typeof (byte))
			{
				SetIntAttribute(name, (int) (byte) value);
			}
			else if (type == typeof (sbyte))
			{
				SetIntAttribute(name, (int) (sbyte) value);
			}
			else if (type == typeof (uint))
			{
				SetIntAttribute(name, (int)((uint)value));
			}
			else if (type == typeof(ushort))
			{
				SetIntAttribute(name, (int) (ushort) value);
			}
			else if (type == typeof (ulong))
			{
				SetIntAttribute(name, (int) (ulong) value);
			}
			else if (type == typeof (float))
			{
				SetFloatAttribute(name, (float) value);
			}
			else if (type == typeof (double))
			{
				SetDoubleAttribute(name, (double) value);
			}
			else if (type == typeof (decimal))
			{
				SetDecimalAttribute(name, (decimal) value);
			}
			else if (type == typeof (bool))
			{
				SetBoolAttribute(name, (bool) value);
			}
			else if (type.IsEnum)
			{
				SetEnumAttribute(name, (Enum) value);
			}
			else if (type == typeof (char))
			{
				SetCharAttribute(name, (char) value);
			}
			else
			{
				throw new ArgumentException(string.Format("Type {0} is not supported by configuration", type.FullName));
			}

			// Do not echo back or log encrypted configuration element attributes
			if (type == typeof (string))
			{
				string storedAttrValue = Convert.ToString(value);
				var encryptionManager = new EncryptionManager<RSAEncryption>();
				bool encryptedAttrValue = storedAttrValue.StartsWith(encryptionManager.Algorithm.EncryptedPrefix);

				// Text that is already encrypted is echoed as passed in; other values are read
				// back through GetStringAttribute, so the caller gets the stored form, such as
				// True for a bool.
				return encryptedAttrValue ? storedAttrValue : GetStringAttribute(name);
			}
			else
			{
				return GetStringAttribute(name);
			}
		}

		void IEditableElement.RemoveAttribute(string attributeName)
		{
			RemoveAttribute(attributeName);
		}

		bool IEditableElement.HasAttribute(string attributeName)
		{
			// Checks the raw XML, so bookkeeping attributes also count.
			return _XmlElement.HasAttribute(attributeName);
		}

		IList<string> IEditableElement.GetPossibleNewChildTagNames()
		{
			return GetPossibleNewChildTagNames();
		}

		IEditableElement IEditableElement.CopyAndAdd(IEditableElement elementToCopy)
		{
			// Only Element instances can be copied; other IEditableElement implementations throw
			// NotImplementedException.
			Element convertedEditableElement = elementToCopy as Element;
			if (convertedEditableElement != null)
				return CopyAndAppend(convertedEditableElement);

			throw new NotImplementedException(LocalizedStringWrapper.Error_CopyNotSupported);
		}

		string IEditableElement.OuterXml
		{
			get
			{
				// Unlike CopyToXml, this writes the stored XML itself, bookkeeping attributes
				// included, indented by two spaces.
				var stringWriter = new StringWriter();
				var writer = new XmlTextWriter(stringWriter);

				writer.Formatting = Formatting.Indented;
				writer.Indentation = 2;
				writer.IndentChar = ' ';

				_XmlElement.WriteTo(writer);
				writer.Flush();
				
				return stringWriter.ToString();
			}
		}

		void IEditableElement.MoveChild(IEditableElement child, int newIndex)
		{
			MoveChild((Element) child, newIndex);
		}

		#region Copy to XML methods
		void IEditableElement.CopyFromXml(XmlElement childXmlElement, CopyFromXmlOptions options)
		{
			CopyFromXml(childXmlElement, options);
		}

		private static bool HasFlag(CopyFromXmlOptions x, CopyFromXmlOptions y)
		{
			// x is the flag being tested and y the options: true when every bit of x is set in y.
			// Example: DeepCopy against AllowMerge | DeepCopy gives true.
			return (x & y) == x;
		}

		protected void CopyFromXml(XmlElement childXmlElement, CopyFromXmlOptions options)
		{
			try
			{
				// Makes AppendNewChild skip default children for the child created below, since
				// the copy supplies its own.
				_isCopyingNodes = true;

				bool allowMerge = HasFlag(CopyFromXmlOptions.AllowMerge, options);

				var attributes = new Dictionary<string, string>();
				foreach (XmlAttribute attribute in childXmlElement.Attributes)
				{
					attributes.Add(attribute.Name, attribute.Value);
				}

				// Looks for an existing child with the same tag and identifier values.
				IEditableElement newChildElement = ((IEditableElement)this).FindChildElement(childXmlElement.Name, attributes);
				if (newChildElement != null && !allowMerge)
				{
					// Without AllowMerge a match is renamed and added as a new child: only the
					// first identifier in name order is changed, and the source must carry it or
					// the dictionary lookup throws KeyNotFoundException.
					foreach (var identifier in newChildElement.GetIdentifiers())
					{
						var currentIdentifier = attributes[identifier];
						long result = 0;
						if (Int64.TryParse(currentIdentifier, out result))
						{
							// A numeric value becomes one more than the largest numeric value
							// among the children; other text becomes Copy Of followed by the
							// matched child's value.
							attributes[identifier] = GetMaxIdentifier(result, identifier);
						}
						else
						{
							attributes[identifier] = String.Format("Copy Of {0}",
							                                         newChildElement.GetAttributeValue(identifier));
						}
						break;
					}
					newChildElement = null;
				}

				if (newChildElement == null)
				{
					// Only attributes the child type declares as editable are copied, so nodeId,
					// ordinal and undeclared attributes of the source are dropped.
					newChildElement = AppendNewChild(childXmlElement.Name);

					var allEditableAttributes = newChildElement.GetEditableAttributes();

					foreach (var key in allEditableAttributes.Keys)
					{
						if (attributes.ContainsKey(key))
						{
							newChildElement.SetAttribute(key, attributes[key]);
						}
					}
				}
				else
				{
					// With AllowMerge the matched child is updated in place: each editable
					// attribute present in the source is set when it is missing or different, and
					// attributes absent from the source are kept.
					foreach (var attr in newChildElement.GetEditableAttributes())
					{
						if (childXmlElement.HasAttribute(attr.Key))
						{
							var sourceValue = childXmlElement.GetAttribute(attr.Key);
							if (!newChildElement.HasAttribute(attr.Key))
							{
								newChildElement.SetAttribute(attr.Key, sourceValue);
							}
							else
							{
								var targetValue = newChildElement.GetAttributeValue(attr.Key);
								if (!sourceValue.Equals(targetValue))
								{
									newChildElement.SetAttribute(attr.Key, sourceValue);
								}
							}
						}
					}
				}

				if (HasFlag(CopyFromXmlOptions.DeepCopy, options))
				{
					// Recurses with the same options into the element children of the source, each
					// matched or added under the new or merged child.
					CopyFromXml(newChildElement, childXmlElement.ChildNodes, options);
				}
			}
			finally
			{
				// Cleared even when a hook or parse throws, so later appends get their default
				// children again.
				_isCopyingNodes = false;
			}
		}

		//Finds the highest numeric identifier among the children and returns the next one
		private string GetMaxIdentifier(long currentIdentifier, string identifier)
		{
			long max = currentIdentifier;

			// Example: a source value of 3 with children holding 1, 3 and 7 returns 8; with
			// children 1 and 3 it returns 4. Non-numeric values are ignored.
			Children.ToList().ForEach(delegate(Element x)
			{
				long temp;
				if (long.TryParse(x.GetAttributeValue(identifier), out temp))
				{
					if (temp > max)
					{
						max = temp;
					}
				}
			});
			return (++max).ToString();
		}

		/// <summary>
		/// Only element children are copied; text or comment nodes in the source are skipped.
		/// </summary>
		private static void CopyFromXml(IEditableElement element, XmlNodeList childNodes, CopyFromXmlOptions options)
		{
			// Each child is copied through the target's interface method, which manages that
			// element's own _isCopyingNodes flag.
			foreach (XmlElement child in childNodes.OfType<XmlElement>())
			{
				element.CopyFromXml(child, options);
			}
		}

		string IEditableElement.CopyToXml()
		{
			return CopyToXml();
		}

		protected string CopyToXml()
		{
			// Writes this element and its whole subtree as indented XML with no declaration,
			// omitting bookkeeping attributes and keeping stored values as they are, so the result
			// carries no node identity.
			var sb = new StringBuilder();
			using (var stringWriter = new StringWriter(sb))
			using (var writer = new XmlTextWriter(stringWriter))
			{
				writer.Formatting = Formatting.Indented;
				CopyElementToXml(writer, true);
			}
			return sb.ToString();
		}

		private string GetConfigName()
		{
			// Returns the empty string when there is no configuration or it is not an
			// IEditableConfig; reading Config throws on a disposed element.
			var result = string.Empty;

			var config = this.Config;
			if (config == null)
			{
				return result;
			}

			var editableConfig = config as IEditableConfig;
			if (editableConfig == null)
			{
				return result;
			}

			result = editableConfig.PrettyName;
			return result;
		}

		private void CopyElementToXml(XmlTextWriter writer, bool deep)
		{
			// Writes the tag, each attribute from GetCurrentAttributeNames and, when deep is true,
			// the children in list order; the end element is written in finally so the writer's
			// nesting stays balanced if a read throws.
			writer.WriteStartElement(TagName);
			try
			{
				var attributes = ((IEditableElement)this).GetCurrentAttributeNames();
				foreach (var attribute in attributes)
				{
					string value = GetAttributeValue(attribute);

					if (value != null)
					{
						writer.WriteStartAttribute(attribute);
						writer.WriteString(value);
						writer.WriteEndAttribute();
					}
				}

				if (deep)
				{
					//for each child..
					foreach (Element child in Children)
					{
						//recursively call...
						child.CopyElementToXml(writer, true);
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
		}
		#endregion

		IEnumerable<string> IEditableElement.GetIdentifiers()
		{
			// Identifier names are sorted, so the identifier that CopyFromXml renames is the
			// alphabetically first one.
			return (from x in ((IEditableElement) this).GetEditableAttributes() where x.Value.IsIdentifier orderby x.Key select x.Key);
		}

		/// <summary>
		/// Determines if the specified attribute is an identifier.
		/// </summary>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		private bool IsIdentifier(string attributeName)
		{
			// True only when the attribute is declared on this type with IsIdentifier set.
			return (from s in ((IEditableElement) this).GetEditableAttributes() where s.Key == attributeName && s.Value.IsIdentifier select s).Any();
		}

		///<summary>
		///    Gets the editable attributes declared on the element type, keyed by attribute name.
		///</summary>
		IDictionary<string, ConfigurationEditorAttributeAttribute> IEditableElement.GetEditableAttributes()
		{
			// The dictionary is built once per element instance from the attributes on its runtime
			// type, inherited ones included; the outer check skips the lock after the first build.
			if (_EditableAttributes == null)
			{
				lock (_AttributeCacheMonitor)
				{
					if (_EditableAttributes == null)
					{
						var attributes = new Dictionary<string, ConfigurationEditorAttributeAttribute>();
						object[] attrs = GetType().GetCustomAttributes(typeof (ConfigurationEditorAttributeAttribute), true);
						foreach (ConfigurationEditorAttributeAttribute attr in attrs)
						{
							// Two declarations with the same AttributeName make Dictionary.Add
							// throw ArgumentException.
							attributes.Add(attr.AttributeName, attr);
						}
						_EditableAttributes = attributes;
					}
				}
			}
			return _EditableAttributes;
		}
		#endregion

		#region Variables

		private IDictionary<string, ConfigurationEditorAttributeAttribute> _EditableAttributes;

		#endregion

		/// <summary>
		/// This is a unique ID that can be associated with the current element. This id ensures 
		/// that a new Node is created for the specified element;
		/// </summary>
		protected long GeneratedUniqueId
		{
			// Same value as NodeId, exposed to subclasses.
			get { return _NodeId; }
		}
	}
}
